using System.Collections.Generic;
using System.IO;

namespace PRUtility
{
    public static class Helper
    {
        /// <summary>
        /// Create the directory when it does not exist
        /// </summary>
        public static void CreateDir(string dir)
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Turn a Hebrew line from logical into visual order: the characters are reversed, but
        /// each run of digits (with '.', '/', ':' or ',' between two digits) keeps its own order.
        /// </summary>
        public static string IsContainDigitsHebReversConverter(string s)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < s.Length; i++)
            {
                int start = i;
                if (char.IsDigit(s[i]))
                {
                    while (i + 1 < s.Length && (char.IsDigit(s[i + 1]) ||
                           (".:/,".IndexOf(s[i + 1]) >= 0 && i + 2 < s.Length && char.IsDigit(s[i + 2]))))
                        i++;
                }
                parts.Add(s.Substring(start, i - start + 1));
            }
            parts.Reverse();
            return string.Concat(parts);
        }
    }
}
