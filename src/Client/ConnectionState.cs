/*
 * Connection lifecycle states in a byte, numbered 0 to 9 in declared order, Uninitialized first.
 */
namespace Ralvitra.Client
{
    public enum ConnectionState : byte
    {
        Uninitialized = 0,
        Connecting = 1,
        Connected = 2,
        Autheticated = 3,
        Joining = 4,
        Joined = 5,
        Leaving = 6,
        Left = 7,
        Disconnecting = 8,
        Disconnected = 9
    }
}
