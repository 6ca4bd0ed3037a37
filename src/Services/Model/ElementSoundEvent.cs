/*
 * Sound events for elements, 0 to 12; Take is 0, so an unset value reads as Take.
 */
namespace Ralvitra.Services.Model
{
    public enum ElementSoundEvent : int
    {
        Take = 0,
        Select = 1,
        Zoom = 2,
        Put = 3,
        Flip = 4,
        Draw = 5,
        Throw = 6,
        Set = 7,
        Give = 8,
        Turn = 9,
        Join = 10,
        CounterChanged = 11,
        Randomize = 12
    }
}
