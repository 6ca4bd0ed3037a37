/*
 * Away/here state held in a byte; Unknown is the zero default.
 */
namespace Ralvitra.Client
{
    public enum AfkStatus : byte
    {
        Unknown = 0,
        Away = 10,
        Here = 20,
    }
}
