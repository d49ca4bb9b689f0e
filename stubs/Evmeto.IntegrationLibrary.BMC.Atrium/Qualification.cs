// Part of the stand-in Atrium server (see AtriumClient.cs): reads an AR System qualification, such as
// 'Name' LIKE "web%" AND NOT ('Count' >= 10 OR 'Status' = "Retired"), into a test of an instance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Evmeto.IntegrationLibrary.BMC.Atrium.Interface;

namespace Evmeto.IntegrationLibrary.BMC.Atrium.Client
{
    internal class Qualification
    {
        private static readonly Regex TokenPattern = new Regex(
            @"\s*(?:(?<field>'[^']*')|(?<string>""(?:[^""]|"""")*"")|(?<number>-?\d+(?:\.\d+)?)|(?<op><=|>=|!=|=|<|>|\(|\))|(?<word>[A-Za-z]+)|(?<bad>\S))",
            RegexOptions.Compiled);

        private readonly List<Match> _tokens;
        private int _position;

        private Qualification(string text)
        {
            _tokens = TokenPattern.Matches(text).Cast<Match>().ToList();
        }

        public static Func<Instance, bool> Parse(string text)
        {
            var parser = new Qualification(text);
            var result = parser.ParseOr();
            if (parser._position < parser._tokens.Count)
            {
                throw parser.Error();
            }
            return result;
        }

        /// <summary>
        /// Orders two values: numbers as numbers (a numeric text against a number too), else as text; null first.
        /// </summary>
        public static int Compare(object left, object right)
        {
            if (left == null || right == null)
            {
                return left == null ? (right == null ? 0 : -1) : 1;
            }
            if ((IsNumber(left) || IsNumber(right)) && TryNumber(left, out var l) && TryNumber(right, out var r))
            {
                return l.CompareTo(r);
            }
            return string.CompareOrdinal(Text(left), Text(right));
        }

        public static object Comparable(RemedyValue value) => value?.Value is CurrencyValue ? value.ToString() : value?.Value;

        private Func<Instance, bool> ParseOr()
        {
            var left = ParseAnd();
            while (Accept("OR"))
            {
                var first = left;
                var second = ParseAnd();
                left = x => first(x) || second(x);
            }
            return left;
        }

        private Func<Instance, bool> ParseAnd()
        {
            var left = ParseNot();
            while (Accept("AND"))
            {
                var first = left;
                var second = ParseNot();
                left = x => first(x) && second(x);
            }
            return left;
        }

        private Func<Instance, bool> ParseNot()
        {
            if (Accept("NOT"))
            {
                var inner = ParseNot();
                return x => !inner(x);
            }
            if (Accept("("))
            {
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            var left = ParseOperand();
            var op = Next();
            var right = ParseOperand();
            switch (op.ToUpperInvariant())
            {
                case "=": return x => Equal(left(x), right(x));
                case "!=": return x => !Equal(left(x), right(x));
                case "<": return x => Ordered(left(x), right(x), c => c < 0);
                case "<=": return x => Ordered(left(x), right(x), c => c <= 0);
                case ">": return x => Ordered(left(x), right(x), c => c > 0);
                case ">=": return x => Ordered(left(x), right(x), c => c >= 0);
                case "LIKE":
                    return x => Like(left(x), right(x));
                default:
                    _position--;
                    throw Error();
            }
        }

        private Func<Instance, object> ParseOperand()
        {
            var token = _position < _tokens.Count ? _tokens[_position] : null;
            _position++;
            if (token?.Groups["field"].Success == true)
            {
                var name = token.Value.Trim().Trim('\'');
                return x => Comparable(x.GetValue(name));
            }
            if (token?.Groups["string"].Success == true)
            {
                var text = token.Value.Trim();
                var value = text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
                return _ => value;
            }
            if (token?.Groups["number"].Success == true)
            {
                var value = decimal.Parse(token.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
                return _ => value;
            }
            _position--;
            throw Error();
        }

        private static bool Equal(object left, object right)
        {
            // An empty text stands for no value, as $NULL$ does.
            left = left as string == string.Empty ? null : left;
            right = right as string == string.Empty ? null : right;
            return Compare(left, right) == 0;
        }

        private static bool Ordered(object left, object right, Func<int, bool> test)
        {
            return left != null && right != null && test(Compare(left, right));
        }

        private static bool Like(object value, object pattern)
        {
            // Regex's own cache keeps one parsed pattern per qualification, not one per instance.
            return value != null && pattern != null && Regex.IsMatch(Text(value), LikePattern(Text(pattern)), RegexOptions.Singleline);
        }

        /// <summary>
        /// % for any run of characters, _ for one, [...] for one of a set ([^...] for one not in it).
        /// </summary>
        private static string LikePattern(string pattern)
        {
            var regex = new StringBuilder("^");
            for (var i = 0; i < pattern.Length; i++)
            {
                var c = pattern[i];
                var close = c == '[' && i + 2 < pattern.Length ? pattern.IndexOf(']', i + 2) : -1;
                if (c == '%')
                {
                    regex.Append(".*");
                }
                else if (c == '_')
                {
                    regex.Append('.');
                }
                else if (close > 0)
                {
                    var set = pattern.Substring(i + 1, close - i - 1);
                    var negated = set.StartsWith('^');
                    regex.Append(negated ? "[^" : "[").Append(Regex.Escape(negated ? set.Substring(1) : set).Replace("]", "\\]")).Append(']');
                    i = close;
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            return regex.Append('$').ToString();
        }

        private static bool IsNumber(object value) => value is int || value is uint || value is long || value is double || value is decimal;

        private static bool TryNumber(object value, out decimal number)
        {
            if (IsNumber(value))
            {
                number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return true;
            }
            return decimal.TryParse(Text(value), NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }

        private static string Text(object value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();

        private bool Accept(string token)
        {
            if (_position < _tokens.Count && string.Equals(_tokens[_position].Value.Trim(), token, StringComparison.OrdinalIgnoreCase))
            {
                _position++;
                return true;
            }
            return false;
        }

        private void Expect(string token)
        {
            if (!Accept(token))
            {
                throw Error();
            }
        }

        private string Next()
        {
            if (_position >= _tokens.Count)
            {
                throw Error();
            }
            return _tokens[_position++].Value.Trim();
        }

        private AtriumException Error()
        {
            var near = _position < _tokens.Count ? $"near '{_tokens[_position].Value.Trim()}'" : "at its end";
            return new AtriumException($"The qualification is not valid {near}.");
        }
    }
}
