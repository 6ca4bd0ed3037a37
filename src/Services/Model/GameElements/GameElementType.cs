/*
 * Kinds of game element, numbered in bands with gaps between them, from Any at zero up to Last at
 * 999; System is imported for the Obsolete attribute.
 */
using System;

namespace Ralvitra.Services.Model.GameElements
{
    public enum GameElementType
    {
        Any = 0,
        
        Cards = 1,
        Tiles = 2,
        Tokens = 3,
        /// <summary>
        /// Marked obsolete in favour of the TokenType enum, so code that still uses this member
        /// gets a warning.
        /// </summary>
        [Obsolete("Use TokenType enum")]
        VerticalTokens = 4,

        Game = 11,
        Boards = 12,
        GamePieces = 13,
        Bags = 14,

        Dice = 22,

        RandomElement = 30,

        GameTables = 40,
        Skyboxes = 45,
        Musicboxes = 46,
        Counters = 47,
        Surfaces = 48,
        HiddenAreas = 49,
        Decks = 50,
        PictureCounters = 55,

        Accessories = 60,

        Hand = 61,

        Group = 100,

        Last = 999
    }
}
