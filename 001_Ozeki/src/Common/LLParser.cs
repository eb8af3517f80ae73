using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ozeki.Common
{
    /// <summary>
    /// Base of the hand-written LL parsers (SDP, SIP). It holds the text and the read position
    /// Idx; the P* methods try to read one element at Idx, move past it and return it, or leave
    /// Idx where it was and return null or false. ParseFailed throws a ParseException.
    /// </summary>
    public abstract class LLParser<T>
    {
        private static readonly ConcurrentDictionary<string, Regex> _regexCache = new ConcurrentDictionary<string, Regex>();
        private readonly Stack<int> _indexStack = new Stack<int>();

        /// <summary>
        /// The text being parsed.
        /// </summary>
        public string Data { get; protected set; }

        /// <summary>
        /// The read position in Data.
        /// </summary>
        public int Idx { get; set; }

        public int Length
        {
            get { return Data == null ? 0 : Data.Length; }
        }

        /// <summary>
        /// Parses one element from the start of data.
        /// </summary>
        public virtual T Parse(string data)
        {
            Data = data;
            Idx = 0;
            _indexStack.Clear();
            return ParseFunction();
        }

        /// <summary>
        /// Parses elements one after the other until the text ends or ParseFunction returns
        /// null. Idx is left after the last element read.
        /// </summary>
        public virtual IEnumerable<T> ParseMany(string data)
        {
            Data = data;
            Idx = 0;
            _indexStack.Clear();
            var result = new List<T>();
            while (Idx < Length)
            {
                var item = ParseFunction();
                if (item == null)
                    break;
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Reads one element at Idx; null if there is none.
        /// </summary>
        protected abstract T ParseFunction();

        public void ParseFailed()
        {
            throw new ParseException("Parse failed", Data, Idx);
        }

        /// <summary>
        /// Calls f until it returns null and gives the results in order; Idx is set back to where
        /// the failing call started.
        /// </summary>
        public ArrayList Many(Func<object> f)
        {
            var result = new ArrayList();
            while (true)
            {
                int start = Idx;
                var item = f();
                if (item == null)
                {
                    Idx = start;
                    break;
                }
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Many that needs at least one result, or fails.
        /// </summary>
        public ArrayList Many1(Func<object> f)
        {
            var result = Many(f);
            if (result.Count == 0)
                ParseFailed();
            return result;
        }

        public bool IsChar(char c)
        {
            return Idx < Length && Data[Idx] == c;
        }

        public bool PChar(char c)
        {
            if (!IsChar(c))
                return false;
            Idx++;
            return true;
        }

        /// <summary>
        /// Reads s exactly (case-sensitive).
        /// </summary>
        public bool PString(string s)
        {
            if (Data == null || Idx + s.Length > Length || string.CompareOrdinal(Data, Idx, s, 0, s.Length) != 0)
                return false;
            Idx += s.Length;
            return true;
        }

        /// <summary>
        /// Reads the longest text at Idx that the pattern matches; '^' in the pattern stands for
        /// Idx. Null if it does not match at Idx.
        /// </summary>
        public string PRegex(string pattern)
        {
            if (Data == null || Idx > Length)
                return null;
            var regex = _regexCache.GetOrAdd(pattern, p => new Regex(@"\G(?:" + p + ")", RegexOptions.CultureInvariant));
            var match = regex.Match(Data, Idx, Length - Idx);
            if (!match.Success || match.Length == 0)
                return null;
            Idx += match.Length;
            return match.Value;
        }

        /// <summary>
        /// PRegex with a ready regex, whose pattern starts with '^' for Idx.
        /// </summary>
        public string PRegex(Regex regex)
        {
            if (Data == null || Idx > Length)
                return null;
            var match = regex.Match(Data, Idx, Length - Idx);
            if (!match.Success || match.Length == 0)
                return null;
            Idx += match.Length;
            return match.Value;
        }

        public bool PSpace()
        {
            return PChar(' ');
        }

        public bool PCrLf()
        {
            return PString("\r\n");
        }

        /// <summary>
        /// Skips spaces and tabs.
        /// </summary>
        public void SkipSpaces()
        {
            while (Idx < Length && (Data[Idx] == ' ' || Data[Idx] == '\t'))
                Idx++;
        }

        /// <summary>
        /// Skips spaces, tabs and line breaks.
        /// </summary>
        public void SkipWhiteSpaces()
        {
            while (Idx < Length && (Data[Idx] == ' ' || Data[Idx] == '\t' || Data[Idx] == '\r' || Data[Idx] == '\n'))
                Idx++;
        }

        public string PDigitChar()
        {
            return PRegex(@"\d");
        }

        public string PDigitPlus()
        {
            return PRegex(@"\d+");
        }

        /// <summary>
        /// One letter or digit.
        /// </summary>
        public string PAlphaNumeric()
        {
            return PRegex("[A-Za-z0-9]");
        }

        /// <summary>
        /// A token of RFC 3261: letters, digits and - . ! % * _ + ` ' ~
        /// </summary>
        public string PToken()
        {
            return PRegex(@"[A-Za-z0-9\-\.!%\*_\+`'~]+");
        }

        /// <summary>
        /// An RFC 3261 word, as in Call-ID: a token that may also hold ( ) &lt; &gt; : \ " / [ ] ? { }.
        /// </summary>
        public string PWord()
        {
            return PRegex(@"[A-Za-z0-9\-\.!%\*_\+`'~\(\)<>:\\""/\[\]\?\{\}]+");
        }

        /// <summary>
        /// A decimal number; null if there are no digits or it does not fit an int.
        /// </summary>
        public int? PInt()
        {
            int start = Idx;
            var digits = PRegex(@"\d+");
            if (digits == null)
                return null;
            int value;
            if (!int.TryParse(digits, out value))
            {
                Idx = start;
                return null;
            }
            return value;
        }

        /// <summary>
        /// The text up to the line break (not read) or the end; null at the end.
        /// </summary>
        public string PGetLine()
        {
            if (Idx >= Length)
                return null;
            int end = Idx;
            while (end < Length && Data[end] != '\r' && Data[end] != '\n')
                end++;
            var line = Data.Substring(Idx, end - Idx);
            Idx = end;
            return line;
        }

        /// <summary>
        /// The text up to endChar, which is not read, or up to the end.
        /// </summary>
        public string PUntil(char endChar)
        {
            int end = Idx;
            while (end < Length && Data[end] != endChar)
                end++;
            var text = Data.Substring(Idx, end - Idx);
            Idx = end;
            return text;
        }

        public bool EndOfString()
        {
            return Idx >= Length;
        }

        /// <summary>
        /// The unread text; Idx does not move.
        /// </summary>
        public string GetRemains()
        {
            return Idx >= Length ? string.Empty : Data.Substring(Idx);
        }

        /// <summary>
        /// Saves Idx; PopIndex goes back to it, ThrowIndex forgets it.
        /// </summary>
        public void PushIndex()
        {
            _indexStack.Push(Idx);
        }

        public void PopIndex()
        {
            if (_indexStack.Count > 0)
                Idx = _indexStack.Pop();
        }

        public void ThrowIndex()
        {
            if (_indexStack.Count > 0)
                _indexStack.Pop();
        }
    }
}
