using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Renrimex.Utilities
{
    /// <summary> String formatting helpers </summary>
    public static class StringUtilities
    {
        /// <summary> The string cut to at most <paramref name="maxLength"/> characters </summary>
        public static string Truncate(string value, int maxLength)
        {
            // A null value is returned as is; otherwise a negative maxLength makes Substring
            // throw.
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        ///     Splits text into lines of at most <paramref name="width"/> characters, breaking between words;
        ///     line breaks and blank lines in the text are kept, and a word longer than a line is cut.
        /// </summary>
        public static IEnumerable<string> WordWrap(string text, int width)
        {
            // A width below one becomes one, so the cutting loop below always shortens the word.
            width = Math.Max(width, 1);
            // CRLF is turned into LF first so that Windows line ends leave no stray CR; a lone CR
            // stays in the text.
            foreach (var paragraph in (text ?? String.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                var line = new StringBuilder();
                foreach (var word in paragraph.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var rest = word;
                    // Example: width 10, line "hello", word "world": 5 + 1 + 5 = 11 > 10, so
                    // "hello" is yielded alone.
                    if (line.Length > 0 && line.Length + 1 + rest.Length > width)
                    {
                        yield return line.ToString();
                        line.Clear();
                    }
                    // A word longer than the width yields full-width pieces, and its remainder
                    // starts the next line.
                    while (rest.Length > width)
                    {
                        yield return rest.Substring(0, width);
                        rest = rest.Substring(width);
                    }
                    line.Append(line.Length > 0 ? " " : "").Append(rest);
                }
                // An empty or all-blank paragraph yields one empty line here, which keeps blank
                // lines.
                yield return line.ToString();
            }
        }

        /// <summary> Each text word-wrapped, one after the other </summary>
        public static IEnumerable<string> WordWrap(IEnumerable<string> texts, int width)
        {
            // A null sequence makes SelectMany throw; a null text inside it gives one empty line.
            return texts.SelectMany(text => WordWrap(text, width));
        }

        /// <summary> The string without its control characters </summary>
        public static string StripControlChars(string value)
        {
            return value == null ? null : new string(value.Where(c => !Char.IsControl(c)).ToArray());
        }

        /// <summary> The singular unit for a count of one, else the plural </summary>
        public static string PluralizeUnits(int count, string singular, string plural)
        {
            return count == 1 ? singular : plural;
        }

        /// <summary> A duration in words, such as "1 hour 30 minutes" </summary>
        public static string TimeSpanString(uint seconds)
        {
            var span = TimeSpan.FromSeconds(seconds);
            var parts = new List<string>();
            // Example: 90061 seconds gives "1 day 1 hour 1 minute 1 second"; units that are zero
            // are left out.
            foreach (var unit in new[] { Tuple.Create((int)span.TotalDays, "day"), Tuple.Create(span.Hours, "hour"),
                                         Tuple.Create(span.Minutes, "minute"), Tuple.Create(span.Seconds, "second") })
            {
                if (unit.Item1 != 0)
                {
                    parts.Add(unit.Item1 + " " + PluralizeUnits(unit.Item1, unit.Item2, unit.Item2 + "s"));
                }
            }
            // Only zero seconds leaves every unit out, hence the explicit "0 seconds".
            return parts.Count == 0 ? "0 seconds" : String.Join(" ", parts);
        }
    }
}
