namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Information about player's control zone, made in game constructor: initial camera and elements
    /// </summary>
    public class GameSetupSeat
    {
        /// <summary>
        /// Seat's position on the table (Requirements: values from table settings: left/right/front/back)
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Seat's color (Requirements: value different from other seats color)
        /// </summary>
        public SeatColor Color { get; set; }

        /// <summary>
        /// Camera settings in JSON
        /// </summary>
        public string DefaultCamera { get; set; }

        /// <summary>
        /// Array of elements setup id
        /// </summary>
        public int[] Elements { get; set; }
    }
}
