/*
 * Room state in a byte; Unknown is the zero default.
 */
namespace Ralvitra.Client
{
    public enum RoomStatus : byte
    {
        Unknown = 0,
        Started = 10,
        Frozen = 20,
    }
}
