/*
 * Fits text into a pixel width by removing characters one at a time and re-measuring with
 * TextRenderer in the given font, and yields any sequence in reverse; both helpers keep no state.
 */
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Wormhole.Common;

namespace Wormhole.Manager.Common
{
    public static class TextTools
    {
        public static string GetEllipsis(string Text, int Width, Font Font)
        {
            bool trimmed = false;

            string result = Text;
            int requiredWidth = Width;
            int calculatedWidth = TextRenderer.MeasureText(Text, Font).Width;
            // Stops once the text fits, when Width is 20 or less (the text is then returned
            // unchanged), or at one character; the "..." added later is not part of the
            // measurement.
            while (calculatedWidth > requiredWidth && requiredWidth > 20 && result.Length > 1)
            {
                result = result.Substring(0, result.Length - 1);
                calculatedWidth = TextRenderer.MeasureText(result, Font).Width;
                trimmed = true;
            }

            if (trimmed)
            {
                result += "...";
            }

            return result;
        }

        public static string GetReverseEllipsis(string Text, int Width, Font Font)
        {
            bool trimmed = false;

            string result = Text;
            int requiredWidth = Width;
            int calculatedWidth = TextRenderer.MeasureText(Text, Font).Width;
            while (calculatedWidth > requiredWidth && requiredWidth > 20 && result.Length > 1)
            {
                // Drops the first character rather than the last, so the end of the text is kept
                // and the marker goes in front.
                result = result.Substring(1, result.Length - 1);
                calculatedWidth = TextRenderer.MeasureText(result, Font).Width;
                trimmed = true;
            }

            if (trimmed)
            {
                result = "..." + result;
            }

            return result;
        }
    }

    public static class ListTools
    {
        public static IEnumerable<T> Reverse<T>(IEnumerable<T> items)
        {
            // get a list
            IList<T> list = items as IList<T>;
            // Non-list sequences are copied once so they can be indexed from the end; because of
            // yield, this runs only when enumeration starts.
            if (list == null)
            {
                list = new List<T>(items);
            }

            // return items backwards
            for (int i = (list.Count - 1); i >= 0; i--)
            {
                yield return list[i];
            }
        }
    }

}
