/*
 * Element materials; Plastic is 0, so an unset value reads as Plastic.
 */
namespace Ralvitra.Services.Model
{
    public enum MaterialType: int
    {
        Plastic = 0,
        Metal = 10,
        Glass = 20,
        Mat = 30,
        Glow = 40,
    }
}
