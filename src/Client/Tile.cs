// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    /// <summary>
    /// Adds no behaviour beyond Element; the type itself distinguishes tiles.
    /// </summary>
    public class Tile : Element
    {
    }
}
