/*
 * Text status source sent by SetTextStatus; Unknown is the zero default.
 */
namespace Ralvitra.Services.Model
{
    public enum TextStatusType : int
    {
        Unknown = 0,
        System = 10,
        Setup = 20,
        User = 30
    }
}
