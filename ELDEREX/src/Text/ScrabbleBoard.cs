using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Text
{
    /// <summary>
    /// Holds a 15x15 grid of upper-case letters with a space marking an empty cell, and finds words
    /// from the dictionary that fit on it using the rack.
    /// </summary>
    public class ScrabbleBoard
    {
        public const int Size = 15;
        private readonly char[,] _grid = new char[Size, Size];
        private readonly HashSet<string> _dictionary;

        public ScrabbleBoard(HashSet<string> dictionary)
        {
            _dictionary = dictionary;
            ClearBoard();
        }

        public void ClearBoard()
        {
            for (int r = 0; r < Size; r++)
                for (int c = 0; c < Size; c++)
                    _grid[r, c] = ' ';
        }

        /// <summary>
        /// Letters are stored upper-cased, so dictionary words only match board letters if they are
        /// upper case too.
        /// </summary>
        public void SetTile(int row, int col, char letter)
        {
            _grid[row, col] = char.ToUpper(letter);
        }

        /// <summary>
        /// Tries every start cell, both directions and every length from 2 to 15, and returns at
        /// most one option per combination: the first dictionary word that fits.
        /// </summary>
        public List<PlacementOption> FindValidPlacements(List<Tile> rack)
        {
            var validOptions = new List<PlacementOption>();
            bool isBoardEmpty = IsBoardEmpty();

            for (int r = 0; r < Size; r++)
            {
                for (int c = 0; c < Size; c++)
                {
                    foreach (Direction dir in System.Enum.GetValues(typeof(Direction)))
                    {
                        for (int length = 2; length <= Size; length++)
                        {
                            var option = EvaluatePlacement(r, c, length, dir, rack, isBoardEmpty);
                            if (option != null)
                            {
                                validOptions.Add(option);
                            }
                        }
                    }
                }
            }
            return validOptions;
        }

        /// <summary>
        /// Returns null when the span runs off the board, touches a tile just before or after it,
        /// misses the centre on an empty board, or touches no tile on a non-empty board.
        /// </summary>
        private PlacementOption EvaluatePlacement(int r, int c, int length, Direction dir, List<Tile> rack, bool isBoardEmpty)
        {
            int dr = dir == Direction.Vertical ? 1 : 0;
            int dc = dir == Direction.Horizontal ? 1 : 0;

            // Only the last cell of the span is checked, because the first cell is already on the
            // board.
            if (r + dr * (length - 1) >= Size || c + dc * (length - 1) >= Size)
                return null;

            // A tile directly before or after the span would extend the word, so such spans are
            // rejected.
            if (r - dr >= 0 && c - dc >= 0 && _grid[r - dr, c - dc] != ' ')
                return null;
            if (r + dr * length < Size && c + dc * length < Size && _grid[r + dr * length, c + dc * length] != ' ')
                return null;

            char[] existingLetters = new char[length];
            List<char> neededLetters = new List<char>();
            bool intersectsExisting = false;

            for (int i = 0; i < length; i++)
            {
                int currentR = r + i * dr;
                int currentC = c + i * dc;
                char existing = _grid[currentR, currentC];

                if (existing != ' ')
                {
                    // Empty cells stay at default(char), which the word match below treats as
                    // free, while a space is never stored in this array.
                    existingLetters[i] = existing;
                    intersectsExisting = true;
                }
                else
                {
                    neededLetters.Add('?'); // Wildcard space in board
                }
            }

            if (isBoardEmpty)
            {
                bool hitsCenter = false;
                for (int i = 0; i < length; i++)
                {
                    // Cell (7,7) is the centre of the 15x15 board, and the first word on an empty
                    // board must cover it.
                    if (r + i * dr == 7 && c + i * dc == 7) hitsCenter = true;
                }
                if (!hitsCenter) return null;
            }
            else
            {
                if (!intersectsExisting) return null;
            }

            string boardPattern = new string(existingLetters);

            // HashSet order is not defined, so which matching word is returned for a span can
            // differ between dictionaries with the same words.
            foreach (string word in _dictionary)
            {
                if (word.Length != length) continue;

                bool matchesPattern = true;
                List<char> lettersToPlace = new List<char>();

                for (int i = 0; i < length; i++)
                {
                    if (existingLetters[i] != default(char) && existingLetters[i] != word[i])
                    {
                        matchesPattern = false;
                        break;
                    }
                    if (existingLetters[i] == default(char))
                    {
                        lettersToPlace.Add(word[i]);
                    }
                }

                // At least one new letter is required, so a word already fully on the board is not
                // offered again.
                if (matchesPattern && lettersToPlace.Count > 0)
                {
                    // Only the letters placed on empty cells are checked against the rack; letters
                    // already on the board are reused.
                    if (RackManager.CanFormWord(new string(lettersToPlace.ToArray()), rack, out _))
                    {
                        return new PlacementOption
                        {
                            Word = word,
                            StartRow = r,
                            StartCol = c,
                            Direction = dir
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checked once per search rather than once per span.
        /// </summary>
        private bool IsBoardEmpty()
        {
            for (int r = 0; r < Size; r++)
                for (int c = 0; c < Size; c++)
                    if (_grid[r, c] != ' ') return false;
            return true;
        }
    }
}
