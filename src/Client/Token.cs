// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    /// <summary>
    /// Adds no behaviour beyond Element; the type itself distinguishes tokens.
    /// </summary>
    public class Token : Element
    {
    }
}
