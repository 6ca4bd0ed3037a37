/*
 * Glow style, int-backed; Unknown is the zero default.
 */
namespace Ralvitra.Services.Model
{
    public enum GlowType: int
    {
        Unknown = 0,
        Holo = 10,
        Metalic = 20
    }
}
