namespace NorsaLix.BaseKit.Utils.Tools
{
    public static class FuzzySearch
    {
        private const int ConsecutiveBonus = 5;
        private const int WordStartBonus = 10;
        private const int LeadingPenalty = 3;
        private const int MaxLeadingPenalty = 9;
        private const int GapPenalty = 2;

        /// <summary>
        /// True when all characters of pattern occur in text in the same order, ignoring case.
        /// The score rewards consecutive runs and matches at word starts, and costs 3 per
        /// character before the first match (at most 9) and 2 per skipped character inside the
        /// match. Every start position is tried and the best score kept, so a substring scores
        /// positive: "nord" in "FleetNord" gives -9 + 10 + 15 = 16, while "abc" spread over
        /// "aXXXXXbXXXXXc" gives 10 - 10 - 10 = -10.
        /// </summary>
        public static bool FuzzyMatchScoring(string pattern, string text, out int score)
        {
            score = 0;
            if (string.IsNullOrEmpty(pattern))
            {
                return true;
            }
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            string p = pattern.ToLowerInvariant();
            string t = text.ToLowerInvariant();
            bool matched = false;
            int best = int.MinValue;

            for (int start = t.IndexOf(p[0]); start >= 0; start = t.IndexOf(p[0], start + 1))
            {
                int current = -System.Math.Min(start * LeadingPenalty, MaxLeadingPenalty);
                int pi = 0;
                int last = -1;
                for (int ti = start; ti < t.Length && pi < p.Length; ti++)
                {
                    if (t[ti] != p[pi])
                    {
                        continue;
                    }

                    if (last >= 0)
                    {
                        current += ti == last + 1 ? ConsecutiveBonus : -(ti - last - 1) * GapPenalty;
                    }
                    if (IsWordStart(text, ti))
                    {
                        current += WordStartBonus;
                    }
                    last = ti;
                    pi++;
                }

                if (pi == p.Length && current > best)
                {
                    matched = true;
                    best = current;
                }
            }

            if (matched)
            {
                score = best;
            }
            return matched;
        }

        private static bool IsWordStart(string text, int index)
        {
            if (index == 0)
            {
                return true;
            }

            char previous = text[index - 1];
            char current = text[index];
            return !char.IsLetterOrDigit(previous)
                || char.IsUpper(current) && char.IsLower(previous)
                || char.IsDigit(current) != char.IsDigit(previous);
        }
    }
}
