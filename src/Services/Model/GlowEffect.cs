/*
 * Glow animation effect, int-backed; Unknown is 0.
 */
namespace Ralvitra.Services.Model
{
    public enum GlowEffect : int
    {
        Unknown = 0,
        Pulse = 10
    }
}
