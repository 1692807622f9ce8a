using PelsaVan;

namespace Several
{
    /// <summary>Small counting helpers brought in with <c>using static Several.EveryMethod</c>.</summary>
    public static class EveryMethod
    {
        /// <summary>
        /// Counts the occurrences of a character in the part of the text that the range covers;
        /// the range is cut to the text.
        /// </summary>
        public static int Count(char c, string text, IndexRange range)
        {
            if (text == null || !range.IsValid) return 0;
            var end = System.Math.Min(range.Next, text.Length);
            var count = 0;
            for (var i = range.Start; i < end; i++)
            {
                if (text[i] == c) count++;
            }
            return count;
        }
    }
}
