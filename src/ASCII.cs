using System;
using System.Text;

namespace MidaVia
{
    /// <summary>
    /// Text helpers for the plain ASCII tables and the switch's command-line replies. White space
    /// here is space, tab, CR and LF.
    /// </summary>
    public static class ASCII
    {
        private static readonly char[] WhiteSpace = { ' ', '\t', '\r', '\n' };
        private static readonly char[] LineEnds = { '\r', '\n' };

        #region Methods

        /// <summary>
        /// Every run of white space becomes one space, and none is left at either end.
        /// </summary>
        public static string ReduceWhiteSpaceCRLF(string text)
        {
            return string.Join(" ", text.Split(WhiteSpace, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string TrimEnds(string text)
        {
            return text.Trim(WhiteSpace);
        }

        /// <summary>
        /// The part of text from start for length characters, clipped to the text, so a start or
        /// length outside it gives the part that overlaps, or an empty string.
        /// </summary>
        public static string Substring(string text, int start, int length)
        {
            int end = Math.Min(text.Length, start + length);

            start = Math.Max(0, start);

            return end > start ? text.Substring(start, end - start) : string.Empty;
        }

        public static bool Find(string pattern, string text)
        {
            return Find(pattern, text, 0, false, out _);
        }

        /// <summary>
        /// True, with the index of the first occurrence at or after startIndex; foundIndex is -1
        /// when there is none. An empty pattern is never found.
        /// </summary>
        public static bool Find(string pattern, string text, int startIndex, bool ignoreCase, out int foundIndex)
        {
            foundIndex = -1;

            if (pattern.Length != 0 && startIndex >= 0 && startIndex <= text.Length)
                foundIndex = text.IndexOf(pattern, startIndex, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

            return foundIndex >= 0;
        }

        /// <summary>
        /// The item-th (from 1) space-separated field of line; with toEnd, that field and all the
        /// fields after it. Empty when the line has fewer fields.
        /// </summary>
        public static string GetSpaceItem(string line, int item, bool toEnd)
        {
            var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (item < 1 || item > fields.Length)
                return string.Empty;

            return toEnd ? string.Join(" ", fields, item - 1, fields.Length - item + 1) : fields[item - 1];
        }

        public static string CopyRemoveChar(string text, char removed)
        {
            return text.Replace(removed.ToString(), string.Empty);
        }

        /// <summary>
        /// Reads a number whose text starts with a radix mark, "^x" for hexadecimal, or none for
        /// decimal. Digits are read up to the first one that is not valid; none give 0.
        /// </summary>
        public static int ToNumberRadix(string text)
        {
            return text.StartsWith("^x") ? ReadNumber(text, 2, 16) : ReadNumber(text, 0, 10);
        }

        public static int ToNumber(string text)
        {
            return ReadNumber(text, 0, 10);
        }

        /// <summary>
        /// From startIndex to the end of its line (CR, LF or the end of the text), the first field
        /// between separators that contains wanted; empty when there is none.
        /// </summary>
        public static string ExtractFieldContaining(char wanted, char separator, string text, int startIndex)
        {
            int endOfLine = text.IndexOfAny(LineEnds, startIndex);

            var line = endOfLine < 0 ? text.Substring(startIndex) : text.Substring(startIndex, endOfLine - startIndex);

            foreach (var field in line.Split(separator))
            {
                if (field.IndexOf(wanted) >= 0)
                    return field;
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps printable ASCII, tab, CR and LF and drops every other character; null gives an
        /// empty string.
        /// </summary>
        public static string MakePrintable(string text)
        {
            var printable = new StringBuilder();

            foreach (var c in text ?? string.Empty)
            {
                if ((c >= ' ' && c <= '~') || c == '\t' || c == '\r' || c == '\n')
                    printable.Append(c);
            }

            return printable.ToString();
        }

        public static string ToUpper(string text)
        {
            return text.ToUpperInvariant();
        }

        /// <summary>
        /// True when the character at index is not white space.
        /// </summary>
        public static bool IsBlackSpace(string text, int index)
        {
            return Array.IndexOf(WhiteSpace, text[index]) < 0;
        }

        #endregion

        #region Private Methods

        private static int ReadNumber(string text, int index, int radix)
        {
            int number = 0;

            for (; index < text.Length; index++)
            {
                int digit = "0123456789abcdef".IndexOf(char.ToLowerInvariant(text[index]));

                if (digit < 0 || digit >= radix)
                    break;

                number = number * radix + digit;
            }

            return number;
        }

        #endregion
    }
}
