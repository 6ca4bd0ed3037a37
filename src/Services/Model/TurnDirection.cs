/*
 * Direction turns pass in: clockwise, anticlockwise or flexible, with zero unknown.
 */
namespace Ralvitra.Services.Model
{
    //Direction / Clockwise
    public enum TurnDirection
    {
        Unknown = 0,

        Clockwise = 1,
        Anticlockwise = 2,
        
        Flexible = 3
    }
}
