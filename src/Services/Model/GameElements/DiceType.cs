/*
 * Each die's value equals its face count, so D20 is 20; zero means unknown.
 */
namespace Ralvitra.Services.Model.GameElements
{
    public enum DiceType
    {
        Unknown = 0,

        D4 = 4,

        D6 = 6,

        D8 = 8,

        D10 = 10,

        D12 = 12,

        D20 = 20
    }
}
