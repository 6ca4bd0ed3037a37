/*
 * Interaction states of a table element, int values 0 to 6, Uninitialized being the zero default.
 */
namespace Ralvitra.Client
{
    public enum ElementAnimationState : int
    {
        Uninitialized = 0,
        Default = 1,
        Hover = 2,
        Drag = 3,
        Release = 4,
        AreaRelease = 5,
        AreaTake = 6,
    }
}
