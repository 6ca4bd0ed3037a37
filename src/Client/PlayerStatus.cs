/*
 * Online presence in a byte, with Unknown as the zero default.
 */
namespace Ralvitra.Client
{
    public enum PlayerStatus : byte
    {
        Unknown = 0,
        Offline = 10,
        Online = 20
    }
}
