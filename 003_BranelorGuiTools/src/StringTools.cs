/*
 * Shortens a backslash-separated path to fit a pixel width in the given font by keeping leading
 * folders, then "...\" and the last part.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace Branelor.GuiTools
{
    public static class StringTools
    {
        /// <summary>
        /// Length is a pixel width measured with TextRenderer, not a character count.
        /// </summary>
        public static String PathShorten(string Path, int Length, Font TextFont)
        {
            String shortPath = Path;
            string[] pathParts = shortPath.Split(new char[] { '\\' });

            StringBuilder strBld = new StringBuilder(Path.Length);
            string lastPart = pathParts[pathParts.Length - 1];

            string sub = "";
            shortPath = sub;

            if (TextRenderer.MeasureText(Path, TextFont).Width < Length)
            {
                return Path;
            }

            // If even the first part plus ellipsis is too wide, only the last part is returned.
            if (TextRenderer.MeasureText(pathParts[0] + "\\...\\" + lastPart, TextFont).Width >= Length)
            {
                return lastPart;
            }

            // The check above ensures the first pass fits, so shortPath is set before any early
            // return; e.g. "C:\a\b\f" may yield "C:\a\...\f".
            for (int i = 0; i < pathParts.Length - 1; i++)
            {
                strBld.Append(pathParts[i] + "\\");
                if (TextRenderer.MeasureText(strBld.ToString() + "...\\" + lastPart, TextFont).Width >= Length)
                {
                    return shortPath;
                }
                shortPath = strBld.ToString() + "...\\" + lastPart;
            }
            return shortPath;
        }

    }
}
