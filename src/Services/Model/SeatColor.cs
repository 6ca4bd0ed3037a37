/*
 * Seat colors 1 to 8, Unknown 0; SaveSeatCameraSettings puts the number into its request path.
 */
namespace Ralvitra.Services.Model
{
    public enum SeatColor: int
    {
        Unknown = 0,
        Blue = 1,
        Red = 2,
        Yellow = 3,
        Green = 4,
        White = 5,
        Purple = 6,
        Brown = 7,
        Black = 8
    }
}
