/*
 * String helpers that open an address in the browser, fit text into a pixel width with an
 * ellipsis, trim quotes, split a command line the Windows way, clean file names, evaluate
 * arithmetic and hold files open as locks. GetEllipsisText searches over Cut candidates, measuring
 * each with Measure. Eval drives the nested ExpressionParser, whose methods share one read
 * position. AcquireFileLock and ReleaseFileLock share the FileLocks registry, keyed by full path,
 * and are meant to be called in pairs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.Infrastructure.Extension
{
    public static class StringExt
    {
        /// <summary>
        /// Where GetEllipsisText cuts the text.
        /// </summary>
        public enum EllipsisFormat
        {
            None,
            End,
            Start,
            Middle
        }

        private const string EllipsisChars = "...";

        /// <summary>
        /// Open streams per full path, compared case-insensitively; a list because one file may be
        /// locked several times. It is only touched under lock(FileLocks).
        /// </summary>
        private static readonly Dictionary<string, List<Stream>> FileLocks = new Dictionary<string, List<Stream>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Opens the address in the default browser.
        /// </summary>
        public static void OpenUrl(this string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            if (PathExt.IsWindows)
            {
                // The address alone is given to Process.Start; the returned Process object is
                // disposed at once without waiting for the browser.
                using (System.Diagnostics.Process.Start(url))
                {
                }
            }
            else
            {
                // A failure to start xdg-open is logged by ShellOpen rather than thrown.
                PathExt.ShellOpen("xdg-open", PathExt.Quote(url));
            }
        }

        /// <summary>
        /// The text shortened with "..." so that it fits into width pixels when drawn with font.
        /// </summary>
        public static string GetEllipsisText(this string text, Font font, float width, EllipsisFormat format)
        {
            // The text comes back unchanged when there is nothing to cut, no font to measure with,
            // or it already fits.
            if (string.IsNullOrEmpty(text) || format == EllipsisFormat.None || font == null || Measure(text, font) <= width)
            {
                return text;
            }
            // The longest cut that fits: the number of original characters kept is searched.
            int low = 0, high = text.Length;
            // If no candidate fits, the bare "..." is returned even though it is wider than width.
            var best = EllipsisChars;
            while (low <= high)
            {
                var keep = (low + high) / 2;
                var candidate = Cut(text, keep, format);
                if (Measure(candidate, font) <= width)
                {
                    best = candidate;
                    low = keep + 1;
                }
                else
                {
                    high = keep - 1;
                }
            }
            return best;
        }

        private static string Cut(string text, int keep, EllipsisFormat format)
        {
            switch (format)
            {
                case EllipsisFormat.Start:
                    // E.g. keep 3 on "abcdef" gives "...def".
                    return EllipsisChars + text.Substring(text.Length - keep);
                case EllipsisFormat.Middle:
                    // The head takes the odd character: keep 5 gives 3 head and 2 tail characters,
                    // so "abcdefgh" becomes "abc...gh".
                    var head = (keep + 1) / 2;
                    return text.Substring(0, head) + EllipsisChars + text.Substring(text.Length - (keep - head));
                default:
                    return text.Substring(0, keep) + EllipsisChars;
            }
        }

        private static float Measure(string text, Font font)
        {
            // NoPadding and SingleLine measure the bare text on one line, and Size.Empty sets no
            // bound; only the width is used.
            return TextRenderer.MeasureText(text, font, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.SingleLine).Width;
        }

        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            // An empty value is found at index 0, so it gives true.
            return source.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// The text without one pair of enclosing double or single quotes.
        /// </summary>
        public static string TrimMatchingQuotes(this string input)
        {
            if (input != null && input.Length >= 2)
            {
                var first = input[0];
                // Both ends must hold the same quote character, and only one pair is removed, so
                // ''a'' gives 'a'.
                if ((first == '"' || first == '\'') && input[input.Length - 1] == first)
                {
                    return input.Substring(1, input.Length - 2);
                }
            }
            return input;
        }

        /// <summary>
        /// Splits a command line into arguments as Windows does: whitespace separates them, double quotes
        /// group, and 2n backslashes before a quote give n backslashes (2n+1 give n and a literal quote).
        /// </summary>
        public static string[] CommandLineToArgs(this string commandLine)
        {
            var args = new List<string>();
            if (string.IsNullOrEmpty(commandLine))
            {
                return args.ToArray();
            }
            var current = new System.Text.StringBuilder();
            var inQuotes = false;
            var hasArg = false;
            for (var i = 0; i < commandLine.Length; i++)
            {
                var c = commandLine[i];
                // A run of backslashes is consumed whole, then the character after it decides:
                // before a quote the run is halved, otherwise it is kept as is. E.g. three
                // backslashes and a quote give one backslash and a literal quote.
                if (c == '\\')
                {
                    var count = 0;
                    while (i < commandLine.Length && commandLine[i] == '\\')
                    {
                        count++;
                        i++;
                    }
                    if (i < commandLine.Length && commandLine[i] == '"')
                    {
                        current.Append('\\', count / 2);
                        if (count % 2 == 1)
                        {
                            current.Append('"');
                        }
                        else
                        {
                            // With an even count the quote toggles quoting as a plain quote would;
                            // the loop's i++ then steps past it.
                            inQuotes = !inQuotes;
                        }
                    }
                    else
                    {
                        current.Append('\\', count);
                        // Steps back so the loop's i++ lands on the character right after the run.
                        i--;
                    }
                    hasArg = true;
                }
                else if (c == '"')
                {
                    inQuotes = !inQuotes;
                    // A quote starts an argument even when it adds no characters, so a "" b gives
                    // three arguments with an empty one in the middle.
                    hasArg = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    // Unquoted whitespace ends the argument; further whitespace adds nothing
                    // because hasArg is already false.
                    if (hasArg)
                    {
                        args.Add(current.ToString());
                        current.Clear();
                        hasArg = false;
                    }
                }
                else
                {
                    current.Append(c);
                    hasArg = true;
                }
            }
            if (hasArg)
            {
                args.Add(current.ToString());
            }
            return args.ToArray();
        }

        /// <summary>
        /// The text with every character that a file name can't hold replaced by '_'.
        /// </summary>
        public static string ReplaceInvalidFilenameChars(this string name)
        {
            if (name == null)
            {
                return null;
            }
            // The fixed set is added to the platform's list, which differs between systems, so
            // these characters are replaced on each of them; control characters are replaced as
            // well, e.g. "a:b" plus a tab gives "a_b_".
            var invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToArray();
            return new string(name.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Evaluates an arithmetic expression (+ - * / %, parentheses, unary signs) and returns the result
        /// as invariant text, e.g. "1+2*3" gives "7". Text that is not such an expression gives null.
        /// </summary>
        public static object Eval(this string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return null;
            }
            try
            {
                var parser = new ExpressionParser(expression);
                var value = parser.ParseExpression();
                // Requiring the end of text after parsing rejects trailing input: "1+2)" stops
                // before ")" and gives null.
                parser.SkipSpaces();
                // Dividing doubles by zero yields Infinity or NaN rather than an exception, so
                // "1/0" and "5%0" end up as null here.
                if (!parser.AtEnd || double.IsNaN(value) || double.IsInfinity(value))
                {
                    return null;
                }
                // "R" keeps enough digits to round-trip, and the invariant culture writes '.' as
                // the decimal point: "7/2" gives "3.5".
                return value.ToString("R", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Recursive descent with one method per precedence level: ParseExpression for + and -,
        /// ParseTerm for * / %, and ParseFactor for signs, parentheses and numbers. All of them
        /// share _pos, which only moves forward.
        /// </summary>
        private class ExpressionParser
        {
            private readonly string _text;
            private int _pos;

            public ExpressionParser(string text)
            {
                _text = text;
            }

            public bool AtEnd
            {
                get { return _pos >= _text.Length; }
            }

            public void SkipSpaces()
            {
                while (!AtEnd && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
            }

            private bool Take(char c)
            {
                // On a miss _pos stays after the skipped spaces, so the next Take starts there.
                SkipSpaces();
                if (!AtEnd && _text[_pos] == c)
                {
                    _pos++;
                    return true;
                }
                return false;
            }

            public double ParseExpression()
            {
                var value = ParseTerm();
                // Operators of one level apply left to right: "8-2-1" gives 6, then 5.
                while (true)
                {
                    if (Take('+'))
                    {
                        value += ParseTerm();
                    }
                    else if (Take('-'))
                    {
                        value -= ParseTerm();
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            private double ParseTerm()
            {
                var value = ParseFactor();
                while (true)
                {
                    if (Take('*'))
                    {
                        value *= ParseFactor();
                    }
                    else if (Take('/'))
                    {
                        value /= ParseFactor();
                    }
                    else if (Take('%'))
                    {
                        value %= ParseFactor();
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            private double ParseFactor()
            {
                // Unary signs recurse and bind tighter than * and /, so "--3" gives 3 and "-2*3"
                // gives -6.
                if (Take('+'))
                {
                    return ParseFactor();
                }
                if (Take('-'))
                {
                    return -ParseFactor();
                }
                if (Take('('))
                {
                    var value = ParseExpression();
                    if (!Take(')'))
                    {
                        throw new FormatException();
                    }
                    return value;
                }
                SkipSpaces();
                var start = _pos;
                // Only digits and '.' are read, with no exponent, so "1e3" stops at "e" and Eval
                // returns null.
                while (!AtEnd && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                {
                    _pos++;
                }
                double number;
                // An empty run, such as a trailing "2*" or a letter, or a number like "1.2.3"
                // throws FormatException, which Eval turns into null.
                if (_pos == start || !double.TryParse(_text.Substring(start, _pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                {
                    throw new FormatException();
                }
                return number;
            }
        }

        /// <summary>
        /// Opens the file for reading and keeps it open, so that other programs can't change or delete it
        /// and an image read from the stream stays valid, until ReleaseFileLock.
        /// </summary>
        public static Stream AcquireFileLock(this string path)
        {
            // FileShare.Read admits other readers but refuses writers while the stream is open. A
            // missing file throws here, before anything is registered.
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            lock (FileLocks)
            {
                List<Stream> streams;
                // Keyed by full path, so relative and absolute spellings of one file share one
                // list.
                if (!FileLocks.TryGetValue(Path.GetFullPath(path), out streams))
                {
                    FileLocks[Path.GetFullPath(path)] = streams = new List<Stream>();
                }
                // Each call adds its own stream, so two acquires need two releases.
                streams.Add(stream);
            }
            return stream;
        }

        /// <summary>
        /// Closes the stream the last AcquireFileLock of the path opened.
        /// </summary>
        public static void ReleaseFileLock(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            Stream stream = null;
            lock (FileLocks)
            {
                List<Stream> streams;
                var key = Path.GetFullPath(path);
                // A path that was never acquired, or is already fully released, does nothing.
                if (FileLocks.TryGetValue(key, out streams) && streams.Count > 0)
                {
                    // Last in, first out: the newest stream for the path is closed first.
                    stream = streams[streams.Count - 1];
                    streams.RemoveAt(streams.Count - 1);
                    if (streams.Count == 0)
                    {
                        // The empty list is dropped so the dictionary holds only paths that are
                        // still locked.
                        FileLocks.Remove(key);
                    }
                }
            }
            // Disposal happens after the lock is left, so closing the file does not hold up other
            // callers.
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }
}
