/*
 * Element subclass adding no members; all behaviour comes from Element.
 */
namespace Ralvitra.Client
{
    public class Meeple : Element
    {
    }
}
