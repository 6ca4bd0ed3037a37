// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    /// <summary>
    /// Adds no behaviour beyond Element; the type itself distinguishes vertical tokens.
    /// </summary>
    public class VerticalToken : Element
    {
    }
}
