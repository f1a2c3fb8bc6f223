/*
 * Data types for a Scrabble simulation: a tile with letter, score and blank flag, and a candidate
 * move with its main word, start cell, direction, total score, cross words and the tiles it
 * places.
 */
using System.Collections.Generic;

namespace Nautilus.ScrabbleSim
{
    public class Tile
    {
        public char Letter { get; set; }
        public int Score { get; set; }
        public bool IsBlank { get; set; }
    }

    public class PlacementMove
    {
        public string PrimaryWord { get; set; }
        public int StartRow { get; set; }
        public int StartCol { get; set; }
        public Direction Direction { get; set; }
        public int TotalScore { get; set; }

        /// <summary>
        /// Each entry gives a board cell, its letter and whether the tile comes from the rack. The
        /// list has no initializer and stays null until assigned.
        /// </summary>
        public List<(int TrueRow, int TrueCol, char Letter, bool IsNewlyPlacedFromRack)> TilesToPlace { get; set; }
        /// <summary>
        /// Starts empty, so cross words can be added without a null check.
        /// </summary>
        public List<string> FormedCrossWords { get; set; } = new List<string>();
    }
}
