using System.Collections.Generic;
using System.Text;

namespace ELDEREX
{
    /// <summary>
    /// Fixed-length binary codes that stay unique when read in either direction: of a code and its
    /// reverse only the smaller is kept, so there are (2^n + 2^ceil(n/2)) / 2 of them.
    /// </summary>
    public static class BidirectionalCode
    {
        public static int GetMaxPossibleTags(int bits)
        {
            return (int)(((1L << bits) + (1L << ((bits + 1) / 2))) / 2);
        }

        /// <summary>
        /// The first count codes in increasing binary order, written with the zero and one texts.
        /// </summary>
        public static List<string> GenerateFixedLengthUniqueBidirectionalTags(int count, int bits, string zero, string one)
        {
            List<string> tags = new List<string>();
            for (long code = 0; code < (1L << bits) && tags.Count < count; code++)
            {
                long reversed = 0;
                for (int i = 0; i < bits; i++)
                    reversed |= ((code >> i) & 1) << (bits - 1 - i);
                if (reversed < code)
                    continue;
                StringBuilder text = new StringBuilder();
                for (int i = bits - 1; i >= 0; i--)
                    text.Append(((code >> i) & 1) == 1 ? one : zero);
                tags.Add(text.ToString());
            }
            return tags;
        }
    }
}
