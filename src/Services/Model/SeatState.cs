/*
 * Has the same fields as GameSetupSeat: position, color, default camera string and element ids.
 */
namespace Ralvitra.Services.Model
{
    public class SeatState
    {
        public int Position { get; set; }

        public SeatColor Color { get; set; }

        public string DefaultCamera { get; set; }

        public int[] Elements { get; set; }
    }
}
