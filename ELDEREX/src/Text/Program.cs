using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Text
{
    public class Program
    {
        /// <summary>
        /// Dictionary words are upper case; WordFinder uppercases its copy, but tile letters are
        /// compared as given.
        /// </summary>
        public static void Main()
        {
            // 1. Load a valid Scrabble Dictionary
            HashSet<String> dict = new HashSet<string> { "CAT", "CATS", "STAR", "CAST", "AT", "SAT" };

            // 2. Define your player rack (Example Rack: C, ?, T)
            // Placing a '?' as a blank tile with a score of 0.
            List<Tile> rack = RackManager.CreateRack("C?T");

            // 3. Test the Word Finder (Rack-Only mode)
            var finder = new WordFinder(dict);
            // Results come back sorted by base score, then by word length, both descending.
            var rackSolutions = finder.FindWordsFromRack(rack);

            Console.WriteLine("--- Words printable from Rack [C, ?, T] ---");
            foreach (var word in rackSolutions)
            {
                // Positions filled by the blank add nothing to the base score.
                Console.WriteLine($"{word.Word} (Base Score: {word.BaseScore})");
            }

            // 4. Test the Scrabble Board Engine
            var board = new ScrabbleBoard(dict);

            // Simulate an existing word on the board: "S", "A" at row 7
            // (Means the center square is the 'S' and 'A' lies next to it)
            board.SetTile(7, 7, 'S');
            board.SetTile(7, 8, 'A');

            // Find all valid board placement moves using our rack tile
            var boardMoves = board.FindValidPlacements(rack);
            Console.WriteLine("\n--- Valid Board Placements ---");
            foreach (var move in boardMoves)
            {
                Console.WriteLine($"Word: {move.Word} at ({move.StartRow},{move.StartCol}) Direction: {move.Direction}");
            }
        }
    }
}
