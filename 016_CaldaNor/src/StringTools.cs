/*
 * Text helpers for display and input: shortening long paths with "...", finding or replacing
 * characters that are invalid in file names, cutting strings to a length, and parsing numbers by
 * trying several cultures in turn.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CaldaNor
{
    public static class StringTools
    {
        public static string ShortenPathname(string pathname, int maxLength)
        {
            if (pathname.Length <= maxLength)
            {
                return pathname;
            }

            var root = Path.GetPathRoot(pathname);
            // A root longer than three characters, such as a UNC share, comes back without its
            // trailing separator, so one is added and the Substring below skips it.
            if (root.Length > 3)
            {
                root += Path.DirectorySeparatorChar;
            }

            var elements = pathname.Substring(root.Length).Split(new[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar});
            var nElements = elements.GetLength(0) - 1;
            // With a single element there are no folders to elide, so only the name itself can be
            // cut.
            if (elements.GetLength(0) == 1)
            {
                if (elements[0].Length > 5)
                {
                    if (root.Length + 6 < maxLength)
                    {
                        return pathname.Substring(0, maxLength - 3) + "...";
                    }

                    return root + elements[0].Substring(0, 3) + "...";
                }

                // Names of five characters or fewer are returned whole, even when the path is
                // still longer than maxLength.
                return pathname;
            }

            // The last element does not fit even beside the root and "...\", so every folder is
            // dropped and the name itself is cut to what room is left, or to three characters.
            if (root.Length + 4 + elements[nElements].Length > maxLength)
            {
                root += "...\\";

                var len = elements[nElements].Length;
                if (len < 6)
                {
                    return root + elements[nElements];
                }

                if (root.Length + 6 < maxLength)
                {
                    len = maxLength - root.Length - 3;
                }
                else
                {
                    len = 3;
                }

                return root + elements[nElements].Substring(0, len) + "...";
            }

            // With one folder and a file, that folder is replaced by "...".
            if (elements.GetLength(0) == 2)
            {
                return root + "...\\" + elements[1];
            }

            // Only folders are searched, not the last element; with equal lengths the first one is
            // kept because the test is strictly greater.
            var longest = 0;
            var longestIndex = 0;
            for (var i = 0; i < nElements; i++)
            {
                if (elements[i].Length > longest)
                {
                    longestIndex = i;
                    longest = elements[i].Length;
                }
            }

            // This estimates the length after the longest folder is replaced by "...". For
            // example, "C:\aa\bbbbbbbb\cc\file.txt" (26) with maxLength 20 gives 26 - 8 + 3 = 21.
            var len2 = pathname.Length - longest + 3;
            var start = longestIndex + 1;
            // The elided span grows one folder to the left, then one to the right, lowering the
            // estimate by each folder's length minus one. In the example, "aa" brings 21 down to
            // 20 and the loop ends.
            while (len2 > maxLength)
            {
                if (longestIndex > 0)
                {
                    len2 -= elements[--longestIndex].Length - 1;
                }

                if (len2 <= maxLength)
                {
                    break;
                }

                if (start < nElements)
                {
                    len2 -= elements[start++].Length - 1;
                }

                // Both ends are reached, so nothing more can be removed and the result may stay
                // over maxLength.
                if (longestIndex == 0 && start == nElements)
                {
                    break;
                }
            }

            // The path is rebuilt as the folders before the span, "...\", the folders after it,
            // then the last element, giving "C:\...\cc\file.txt" in the example.
            for (var j = 0; j < longestIndex; j++)
            {
                root = root + elements[j] + Path.DirectorySeparatorChar;
            }

            root += "...\\";
            for (var k = start; k < nElements; k++)
            {
                root = root + elements[k] + Path.DirectorySeparatorChar;
            }

            return root + elements[nElements];
        }

        public static bool ContainsInvalidFileChars(string s)
        {
            // Each invalid file-name character is checked against the string, and the search stops
            // at the first one found.
            return Path.GetInvalidFileNameChars().Any(c => s.IndexOf(c) != -1);
        }

        public static string ReplaceInvalidFileChars(string s, char repl)
        {
            var stringBuilder = new StringBuilder(s);
            // Each invalid character is replaced in turn on the same builder.
            stringBuilder = Path.GetInvalidFileNameChars().Aggregate(stringBuilder, (sb, c) => sb.Replace(c, repl));

            return stringBuilder.ToString();
        }

        public static string Truncate(string source, int length)
        {
            if (source.Length > length)
            {
                source = source.Substring(0, length);
            }

            return source;
        }

        public static string TruncateWithEllipses(string source, int length)
        {
            // When length is five or less the string is returned unchanged, however long it is.
            if (length > 5)
            {
                source = source.Length <= length ? source : Truncate(source, length - 3) + "...";
            }

            return source;
        }

        /// <summary>
        /// The current culture is tried first, then en-GB, then the invariant culture; the first
        /// successful parse wins, and null is returned when all three fail.
        /// </summary>
        public static decimal? ParseDecimalStringForAnyCulture(string d)
        {
            decimal value;
            // Try Current Culture First
            var success = decimal.TryParse(d, NumberStyles.Any, CultureInfo.CurrentCulture, out value)
                          // Try en-GB second
                          || decimal.TryParse(d, NumberStyles.Any, CultureInfo.GetCultureInfo("en-GB"), out value)
                          // Fallback to Invariant Culture.
                          || decimal.TryParse(d, NumberStyles.Any, CultureInfo.InvariantCulture, out value);

            if (!success)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Tries the same three cultures in the same order as the decimal version.
        /// </summary>
        public static double? ParseDoubleStringForAnyCulture(string d)
        {
            double value;
            // Try Current Culture First
            var success = double.TryParse(d, NumberStyles.Any, CultureInfo.CurrentCulture, out value)
                          // Try en-GB second
                          || double.TryParse(d, NumberStyles.Any, CultureInfo.GetCultureInfo("en-GB"), out value)
                          // Fallback to Invariant Culture.
                          || double.TryParse(d, NumberStyles.Any, CultureInfo.InvariantCulture, out value);

            if (!success)
            {
                return null;
            }

            return value;
        }
    }
}
