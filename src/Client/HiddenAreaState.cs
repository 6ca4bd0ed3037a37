/*
 * Hidden area visibility, int-backed; Unknown is the zero default.
 */
namespace Ralvitra.Client
{
    public enum HiddenAreaState : int
    {
        Unknown = 0,
        Hidden = 1,
        Visible = 2
    }
}
