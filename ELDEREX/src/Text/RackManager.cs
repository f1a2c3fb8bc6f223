using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Text
{
    /// <summary>
    /// Builds racks of tiles and checks which words a rack can spell; '?' is a blank tile worth 0.
    /// </summary>
    public static class RackManager
    {
        // English tile values
        private static readonly Dictionary<char, int> Scores = new Dictionary<char, int>
        {
            {'A',1},{'B',3},{'C',3},{'D',2},{'E',1},{'F',4},{'G',2},{'H',4},{'I',1},{'J',8},{'K',5},{'L',1},{'M',3},
            {'N',1},{'O',1},{'P',3},{'Q',10},{'R',1},{'S',1},{'T',1},{'U',1},{'V',4},{'W',4},{'X',8},{'Y',4},{'Z',10}
        };

        public static List<Tile> CreateRack(string letters)
        {
            return letters.Select(c => new Tile { Letter = c, Score = Scores.TryGetValue(char.ToUpper(c), out int s) ? s : 0 }).ToList();
        }

        /// <summary>
        /// Uses a matching letter tile where one is left, else a blank; blanks maps the word
        /// positions filled by blanks to the letter they stand for.
        /// </summary>
        public static bool CanFormWord(string word, List<Tile> rack, out Dictionary<int, char> blanks)
        {
            blanks = new Dictionary<int, char>();
            List<Tile> tempRack = new List<Tile>(rack);
            for (int i = 0; i < word.Length; i++)
            {
                Tile tile = tempRack.FirstOrDefault(t => t.Letter == word[i]) ?? tempRack.FirstOrDefault(t => t.Letter == '?');
                if (tile == null)
                {
                    return false;
                }
                if (tile.Letter == '?')
                {
                    blanks[i] = word[i];
                }
                tempRack.Remove(tile);
            }
            return true;
        }
    }

    /// <summary>
    /// A board placement found by ScrabbleBoard: the simulator's PlacementMove with the word
    /// under the name Word and the direction as ELDEREX.Direction.
    /// </summary>
    public class PlacementOption : Nautilus.ScrabbleSim.PlacementMove
    {
        public string Word { get => PrimaryWord; set => PrimaryWord = value; }
        public new Direction Direction { get => (Direction)base.Direction; set => base.Direction = (Nautilus.ScrabbleSim.Direction)value; }
    }
}
