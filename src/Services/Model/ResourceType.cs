/*
 * Resource packaging kinds, int-backed; Unknown is 0.
 */
namespace Ralvitra.Services.Model
{
    public enum ResourceType : int
    {
        Unknown = 0,
        Bundled = 10,
        Separated = 20
    }
}
