/*
 * Turn-based mode, sandbox or turn by turn, with zero meaning unknown.
 */
namespace Ralvitra.Services.Model
{
    public enum TurnbasedMode
    {
        Unknown = 0,

        Sandbox = 1,
        TurnByTurn = 2
    }
}
