using System;
using System.Text;

namespace AdminTools
{
    /// <summary>
    /// Contains commonly used string extensions.
    /// </summary>
    public static class StringExtensions
    {
        #region "Helps" 
        /// <summary>
        /// Repeats the input the given number of times.
        /// </summary>
        public static string Repeat(this string input, int count)
        {
            // Null and empty input give an empty string for any count.
            if (!string.IsNullOrEmpty(input))
            {
                // A negative count makes this capacity negative, which throws
                // ArgumentOutOfRangeException; a count of zero returns an empty string.
                var builder = new StringBuilder(input.Length * count);
                for (int i = 0; i < count; i++)
                {
                    builder.Append(input);
                }
                return builder.ToString();
            }
            else
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Gets up to two characters after the last decimal point.
        /// </summary>
        public static string wqAfterDecimal(this string input)
        {
            
            int len = input.Length;
            int pos = input.LastIndexOf(".");
            // A point at index 0 counts too, so ".5" returns "5".
            if (pos >= 0)
            {
                // For "12.345", len is 6 and pos is 2, so Min(2, 3) takes "34"; for "12." the
                // length is 0 and the result is empty.
                return input.Substring(pos + 1, Math.Min(2, len - pos - 1));
            }
            else
                return "";
        }


        /// <summary>
        /// Replaces the character at the given position.
        /// </summary>
        public static string wqReplacePosChar(this string input, char Chr, int Pos)
        {
            string ReplaceIt = ".";
            try
            {
                string strLeft = input.Substring(0, Pos);
                // The character at Pos is dropped and replaced by Chr. For "abcd", Pos 1, 'X' the
                // result is "aXcd".
                string strRight = input.Substring(Pos + 1);
                ReplaceIt = $"{strLeft}{Chr}{strRight}";
            }
            catch
            {
                // Any exception, such as Pos being negative or at or past the end (for "abcd", Pos
                // 4 fails here) or a null input, makes the result "*" instead of propagating.
                ReplaceIt = "*";
            }
            return ReplaceIt;
        }


        /// <summary>
        /// Gets the left characters (how many).
        /// </summary>
        /// <param name="input">The input (this).</param>
        /// <param name="howMany">How many.</param>
        /// <returns></returns>
        public static string wqLeft(this string input, int howMany)
        {
            if (String.IsNullOrWhiteSpace(input)) return String.Empty;
            var trimmedstring = input.Trim();
            // Both the check and the cut use the trimmed text, so "  abc" with howMany 2 gives "ab". A
            // negative count throws.
            return howMany < trimmedstring.Length ? trimmedstring.Substring(0, howMany) : trimmedstring;
        }


        /// <summary>
        /// Gets the right characters (how many).
        /// </summary>
        /// <param name="input">The input (this).</param>
        /// <param name="howMany">How many.</param>
        /// <returns></returns>
        public static string wqRight(this string input, int howMany)
        {
            if (String.IsNullOrWhiteSpace(input)) return String.Empty;
            var trimmedstring = input.Trim();
            // Both the check and the cut use the trimmed text, so "  abcd " with 2 gives "cd". A
            // negative count throws.
            return howMany < trimmedstring.Length ? trimmedstring.Substring(trimmedstring.Length - howMany) : trimmedstring;
        }


        /// <summary>
        /// Removes the given number of characters from the end.
        /// </summary>
        public static string wqTrimRight(this string input, int howMany)
        {
            if (String.IsNullOrWhiteSpace(input)) return String.Empty;
            // Removing as many characters as the string holds, or more, or a negative number,
            // yields an empty string. "abcde" with 2 gives "abc".
            if (howMany >= input.Length || howMany < 0) return String.Empty;
            return input.Substring(0, input.Length - howMany);
        }

        /// <summary>
        /// Reverses a string.
        /// </summary>
        /// <param name="input">The string to reverse.</param>
        /// <returns>The reversed string.</returns>
        public static string wqReverse(this string input)
        {
            // Whitespace-only input returns empty rather than the reversed spaces.
            if (String.IsNullOrWhiteSpace(input)) return String.Empty;

            char[] characters = input.ToCharArray();
            Array.Reverse(characters);
            return new String(characters);
        }

        /// <summary>
        /// Determines whether this instance is integer32 WQ.
        /// </summary>
        /// <param name="Str">The string.</param>
        /// <returns>
        ///   <c>true</c> if the specified this is integer32 wq; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsInt32_WQ(this string Str)
        {
            // TryParse returns false for null and uses the current culture.
            return Int32.TryParse(Str, out _);
        }

        /// <summary>
        /// Determines whether this instance is integer64 WQ.
        /// </summary>
        /// <param name="Str">The string.</param>
        /// <returns>
        ///   <c>true</c> if the specified this is integer64 wq; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsInt64_WQ(this string Str)
        {
            return Int64.TryParse(Str, out _);
        }


        /// <summary>
        /// Determines whether this instance is double WQ.  double=15-16 significant digits.
        /// </summary>
        /// <param name="Str">The string.</param>
        /// <returns>
        ///   <c>true</c> if the specified this is double wq; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDouble_WQ(this string Str)
        {
            // Parsing follows the current culture's decimal and group separators, so the same text
            // can pass on one machine and fail on another.
            return Double.TryParse(Str, out _);
        }


        /// <summary>
        /// Determines whether this instance is float WQ.  float=6-7 significant digits.
        /// </summary>
        /// <param name="Str">The string.</param>
        /// <returns>
        ///   <c>true</c> if the specified this is float wq; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFloat_WQ(this string Str)
        {
            return float.TryParse(Str, out _);
        }

        /// <summary>
        /// Determines whether this instance is decimal WQ.  decimal=28-29 significant digits.
        /// </summary>
        /// <param name="Str">The string.</param>
        /// <returns>
        ///   <c>true</c> if the specified this is decimal wq; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDecimal_WQ(this string Str)
        {
            return decimal.TryParse(Str, out _);
        }

        /// <summary>
        /// Determines whether this instance is date time WQ.
        /// </summary>
        /// <param name="Str">The string.</param>
        /// <returns>
        ///   <c>true</c> if the specified this is date time WQ; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDateTime_WQ(this string Str)
        {
            // Accepted date formats depend on the current culture.
            return DateTime.TryParse(Str, out _);
        }
        #endregion "Helps" //--------------------------------------------
    } //END Class
} //END Namespace
