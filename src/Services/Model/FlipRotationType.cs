/*
 * Flip rotation style; Default is the zero value.
 */
namespace Ralvitra.Services.Model
{
    public enum FlipRotationType : int
    {
        Default = 0,
        OppositeSide = 10
    }
}
