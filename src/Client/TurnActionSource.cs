/*
 * Origin of a turn action, int-backed, with Unknown as the default.
 */
namespace Ralvitra.Client
{
    public enum TurnActionSource : int
    {
        Unknown = 0,
        Initialization =  1,
        Player = 2,
        ServerAction = 3
    }
}
