/*
 * Ready-check state of a seat; Unknown is the zero default.
 */
namespace Ralvitra.Services.Model
{
    public enum SeatReadyCheckStatus : int
    {
        Unknown = 0,
        Ready = 10
    }
}
