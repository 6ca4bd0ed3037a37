/*
 * Scaling behaviour; Fill is 0, so it is the default.
 */
namespace Ralvitra.Services.Model
{
    public enum ScaleMode : int
    {
        Fill = 0,
        Resize = 10
    }
}
