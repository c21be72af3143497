// Stand-in for the Viper search server: the comparison of two texts (see SearchServer.cs).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RemotingTypes;

namespace ViperServerStandIn
{
    internal static class Matcher
    {
        /// <summary>
        /// Finds the runs of at least runWords words that the master text shares with the found
        /// document, longest first and without overlaps, and fills its common areas, paired by index
        /// and in master order, and its PRs: the share of the master text's characters they cover,
        /// the adjusted one counting only runs of at least adjustedRunWords words. False when none.
        /// </summary>
        public static bool Compare(string master, FoundDocumentInformation found, int runWords, int adjustedRunWords)
        {
            MatchCollection m = Regex.Matches(master, @"\w+"), f = Regex.Matches(found.Text, @"\w+");
            List<int[]> runs = new List<int[]>();
            int[] previous = new int[f.Count + 1], current = new int[f.Count + 1];
            for (int i = 0; i < m.Count; i++)
            {
                for (int j = 0; j < f.Count; j++)
                {
                    current[j + 1] = Same(m[i], f[j]) ? previous[j] + 1 : 0;
                    bool continues = i + 1 < m.Count && j + 1 < f.Count && Same(m[i + 1], f[j + 1]);
                    if (current[j + 1] >= runWords && !continues)
                        runs.Add(new[] { i + 1 - current[j + 1], j + 1 - current[j + 1], current[j + 1] });
                }
                int[] swap = previous; previous = current; current = swap;
            }
            runs.Sort((a, b) => a[2] != b[2] ? b[2] - a[2] : a[0] - b[0]);

            bool[] usedMaster = new bool[m.Count], usedFound = new bool[f.Count];
            SortedList<int, int[]> accepted = new SortedList<int, int[]>();
            foreach (int[] run in runs)
            {
                if (Array.IndexOf(usedMaster, true, run[0], run[2]) >= 0 || Array.IndexOf(usedFound, true, run[1], run[2]) >= 0)
                    continue;
                for (int k = 0; k < run[2]; k++)
                    usedMaster[run[0] + k] = usedFound[run[1] + k] = true;
                accepted.Add(run[0], run);
            }
            if (accepted.Count == 0)
                return false;

            int full = 0, adjusted = 0;
            foreach (int[] run in accepted.Values)
            {
                CommonArea area = Area(m, run[0], run[2]);
                found.MasterCommonAreas.Add(area);
                found.FoundCommonAreas.Add(Area(f, run[1], run[2]));
                full += area.Length;
                if (run[2] >= adjustedRunWords)
                    adjusted += area.Length;
            }
            found.FullPR = Math.Min(100, 100 * full / master.Length);
            found.AdjustedPR = Math.Min(100, 100 * adjusted / master.Length);
            return true;
        }

        private static bool Same(Match a, Match b)
        {
            return string.Equals(a.Value, b.Value, StringComparison.OrdinalIgnoreCase);
        }

        private static CommonArea Area(MatchCollection words, int first, int count)
        {
            Match last = words[first + count - 1];
            return new CommonArea(words[first].Index, last.Index + last.Length - words[first].Index);
        }
    }
}
