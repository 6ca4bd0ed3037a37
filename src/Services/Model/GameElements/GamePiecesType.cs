/*
 * Where game pieces come from, Library or Custom, spaced ten apart with zero unknown.
 */
namespace Ralvitra.Services.Model.GameElements
{
    public enum GamePiecesType
    {
        Unknown = 0,

        Library = 10,

        Custom = 20
    }
}
