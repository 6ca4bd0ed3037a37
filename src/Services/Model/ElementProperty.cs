/*
 * Element properties numbered 1 to 11, with ElementId set apart at 1000 and Undefined at 0.
 */
namespace Ralvitra.Services.Model
{
    public enum ElementProperty : int
    {
        Undefined = 0,
        Position = 1,
        Rotation = 2,
        BottomFace = 3,
        DeckId = 4,
        Elements = 5,
        Seat = 6,
        Scale = 7,
        Locked = 8,
        CounterValue = 9,
        SeatColor = 10,
        IsVisible = 11,
        ElementId = 1000
    }
}
