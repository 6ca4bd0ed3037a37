/*
 * Maps each element type to a height for stacking or placement. Flat types get 0.02, tiles,
 * tokens, musicboxes and counters get 0.2, vertical tokens get 0.3 and hidden areas get 0.25.
 */
using Ralvitra.Services.Model;

namespace Ralvitra.Services.Model.GameElements
{
    public static class GameElementTypeExtension
    {
        public static float GetHeight(this GameElementType type)
        {
            switch (type)
            {
                case GameElementType.Cards:
                case GameElementType.Boards:
                case GameElementType.RandomElement:
                case GameElementType.Surfaces:
                    return 0.02f;
                case GameElementType.Tiles:
                case GameElementType.Tokens:
                case GameElementType.Musicboxes:
                case GameElementType.Counters:
                    return 0.2f;
                case GameElementType.VerticalTokens:
                    return 0.3f;
                case GameElementType.HiddenAreas:
                    return 0.25f;
                // Dice, game pieces and every type not listed above get 0.1.
                default:
                    return 0.1f;
            }
        }
    }
}
