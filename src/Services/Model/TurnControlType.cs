/*
 * Turn control setting: off, turn by turn, or simultaneous, with zero unknown.
 */
namespace Ralvitra.Services.Model
{
    public enum TurnControlType
    {
        Unknown = 0,

        Off = 1,
        TurnByTurn = 2,
        Simultaneous = 3
    }
}
