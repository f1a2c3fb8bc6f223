using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Text
{
	/// <summary>
	/// Simple Class that contains tile information
	///	</summary>
	public class Tile
	{
		public char Letter { get; set; }
		public int Score { get; set; }
	}

    /// <summary>
    /// A class helper to store rack words - compliant to the previous word finder
    /// </summary>
	public class CandidateWord
	{
		public string Word { get; set; }
		public int BaseScore { get; set; }
		public Dictionary<int, char> BlankAssignments { get; set; }
	}

	/// <summary>
	/// Class: WordFinder
	/// Description: Helper class that stores similar properties and functions as previous RackManager class
	/// </summary>
	public class WordFinder
	{
		private readonly HashSet< string> _dictionary;
		
		/// <summary>
		/// Words differing only in case collapse to one entry. Tile letters are not converted, so
		/// only upper-case tiles can match.
		/// </summary>
		public WordFinder(IEnumerable<string> dictionary)
		{
			// Normalize dictionary to upper case for consistency in tile comparison
			_dictionary = new HashSet<string>(dictionary.Select(w => w.ToUpper()));
		}
		
		/// <summary>
		/// Atempt to build a word from rack tiles only ( similar to Boggle, but adapted to account for scores)
		/// </summary>
		public List<CandidateWord> FindWordsFromRack(List<Tile> rack)
		{
			var validWords = new List<CandidateWord>();
			// HashSet order is unspecified, so words tied on both score and length come back in no
			// fixed order.
			foreach (var word in _dictionary)
			{
				Dictionary<int, char> blanks;
				if (RackManager.CanFormWord(word, rack, out blanks))
				{
					int score = CalculateBaseScore(word, rack, blanks);
					
					validWords.Add(new CandidateWord { 
					               Word = word, 
					               BaseScore = score,
					               BlankAssignments = blanks });
				}
			}
			
			// Sort by High Score first, then by Length
			return validWords.OrderByDescending(w => w.BaseScore).ThenByDescending(w => w.Word.Length).ToList();
		}
		
		// Helper: Calculate raw score based on physical rack tiles (blanks score 0)
		private int CalculateBaseScore(string word,
		                               List<Tile> rack,
		                               Dictionary<int, char> blankAssignments)
		{
			int score = 0;
			// Shallow copy: removing matched tiles leaves the caller's list intact, and each tile
			// scores once. The word AA with one A tile worth 1 scores 1.
			var tempRack = new List<Tile>(rack);
			
			for (int i = 0; i < word.Length; i++)
			{
				// Fist check if the index i exists within blankAssignement
				if ( !blankAssignments.ContainsKey(i))
				{
					// We are dealing with a letter here automatically, not blank tiles
					char c = word[i];
					var matchingTile = tempRack.FirstOrDefault(t => t.Letter == c);
					// A letter with no remaining tile adds nothing instead of failing.
					if (matchingTile != null)
					{
						// add score to letter
						score += matchingTile.Score;
						tempRack.Remove(matchingTile);
					}
				}
			}
			return score;
		}
	}
}
