/*
 * Int-backed seat system status; Ready is 0, so it is the default.
 */
namespace Ralvitra.Client
{
    public enum SystemStatus : int
    {
        Ready = 0,
        Pass = 1,
        AFK = 2
    }
}
