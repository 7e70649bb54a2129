// Stand-in for the SQL lobby filter a Photon server applies to room lists: a small evaluator of WHERE-clauses over the
// properties a room lists in the lobby (comparisons = <> != < > <= >=, LIKE with % and _, AND, OR, NOT, parentheses).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>
    /// Photon's server accepts only the keys C0 to C9 in a SQL lobby filter. This evaluator reads
    /// any name as a property key and looks it up with an exact, case-sensitive match, whereas
    /// SQLite column names ignore case.
    /// </summary>
    internal class SqlFilter
    {
        private enum Kind
        {
            Name,
            Number,
            Text,
            Symbol,
            End
        }

        private struct Token
        {
            public Kind Kind;
            public string Text;
            public double Number;
        }

        private readonly List<Token> _tokens;
        private int _pos;
        private Func<Hashtable, bool> _matches;

        private SqlFilter(List<Token> tokens)
        {
            _tokens = tokens;
        }

        public bool Matches(Hashtable properties)
        {
            return _matches(properties);
        }

        // Null for an empty filter (every room matches); throws FormatException for one it cannot read.
        public static SqlFilter Parse(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return null;
            }
            SqlFilter parsed = new SqlFilter(Tokenize(filter));
            parsed._matches = parsed.ParseOr();
            if (parsed.Peek.Kind != Kind.End)
            {
                throw new FormatException("Unexpected '" + parsed.Peek.Text + "' in SQL filter: " + filter);
            }
            return parsed;
        }

        private static List<Token> Tokenize(string s)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                    {
                        i++;
                    }
                    tokens.Add(new Token { Kind = Kind.Name, Text = s.Substring(start, i - start) });
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                    {
                        i++;
                    }
                    string text = s.Substring(start, i - start);
                    tokens.Add(new Token { Kind = Kind.Number, Text = text, Number = double.Parse(text, CultureInfo.InvariantCulture) });
                }
                else if (c == '"' || c == '\'')
                {
                    StringBuilder text = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= s.Length)
                        {
                            throw new FormatException("Unterminated string in SQL filter: " + s);
                        }
                        if (s[i] == c)
                        {
                            if (i + 1 < s.Length && s[i + 1] == c)
                            {
                                text.Append(c);
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        text.Append(s[i++]);
                    }
                    tokens.Add(new Token { Kind = Kind.Text, Text = text.ToString() });
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=")
                    {
                        tokens.Add(new Token { Kind = Kind.Symbol, Text = two });
                        i += 2;
                    }
                    else if ("=<>()-".IndexOf(c) >= 0)
                    {
                        tokens.Add(new Token { Kind = Kind.Symbol, Text = c.ToString() });
                        i++;
                    }
                    else
                    {
                        throw new FormatException("Unexpected '" + c + "' in SQL filter: " + s);
                    }
                }
            }
            tokens.Add(new Token { Kind = Kind.End, Text = "" });
            return tokens;
        }

        private Token Peek
        {
            get { return _tokens[_pos]; }
        }

        private bool IsKeyword(string keyword)
        {
            return Peek.Kind == Kind.Name && string.Equals(Peek.Text, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private Func<Hashtable, bool> ParseOr()
        {
            Func<Hashtable, bool> left = ParseAnd();
            while (IsKeyword("OR"))
            {
                _pos++;
                Func<Hashtable, bool> a = left;
                Func<Hashtable, bool> b = ParseAnd();
                left = p => a(p) || b(p);
            }
            return left;
        }

        private Func<Hashtable, bool> ParseAnd()
        {
            Func<Hashtable, bool> left = ParseNot();
            while (IsKeyword("AND"))
            {
                _pos++;
                Func<Hashtable, bool> a = left;
                Func<Hashtable, bool> b = ParseNot();
                left = p => a(p) && b(p);
            }
            return left;
        }

        private Func<Hashtable, bool> ParseNot()
        {
            if (IsKeyword("NOT"))
            {
                _pos++;
                Func<Hashtable, bool> inner = ParseNot();
                // A missing property makes a comparison false, so NOT turns it true and the room
                // matches. In SQL, a comparison with NULL stays unknown, and NOT does not make the
                // room match.
                return p => !inner(p);
            }
            if (Peek.Kind == Kind.Symbol && Peek.Text == "(")
            {
                _pos++;
                Func<Hashtable, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            return ParseComparison();
        }

        private Func<Hashtable, bool> ParseComparison()
        {
            Func<Hashtable, object> left = ParseOperand();
            bool negate = false;
            if (IsKeyword("NOT"))
            {
                _pos++;
                negate = true;
                if (!IsKeyword("LIKE"))
                {
                    throw new FormatException("Expected LIKE after NOT in SQL filter.");
                }
            }
            if (IsKeyword("LIKE"))
            {
                _pos++;
                Func<Hashtable, object> pattern = ParseOperand();
                return p =>
                {
                    object value = left(p);
                    object like = pattern(p);
                    if (value == null || like == null)
                    {
                        return false;
                    }
                    return Like(Convert.ToString(value, CultureInfo.InvariantCulture), Convert.ToString(like, CultureInfo.InvariantCulture)) != negate;
                };
            }

            // SQL operators other than those listed, such as BETWEEN, IN or IS NULL, are not read
            // here and throw FormatException, though SQLite's WHERE-clause accepts them.
            if (Peek.Kind != Kind.Symbol || Array.IndexOf(new[] { "=", "<>", "!=", "<", ">", "<=", ">=" }, Peek.Text) < 0)
            {
                throw new FormatException("Expected a comparison in SQL filter, found '" + Peek.Text + "'.");
            }
            string op = Peek.Text;
            _pos++;
            Func<Hashtable, object> right = ParseOperand();
            return p => Compare(left(p), op, right(p));
        }

        private Func<Hashtable, object> ParseOperand()
        {
            Token token = Peek;
            _pos++;
            if (token.Kind == Kind.Number)
            {
                object number = token.Number;
                return p => number;
            }
            if (token.Kind == Kind.Text)
            {
                object text = token.Text;
                return p => text;
            }
            if (token.Kind == Kind.Symbol && token.Text == "-" && Peek.Kind == Kind.Number)
            {
                object number = -Peek.Number;
                _pos++;
                return p => number;
            }
            if (token.Kind == Kind.Name)
            {
                string key = token.Text;
                return p => p[key];
            }
            throw new FormatException("Expected a value in SQL filter, found '" + token.Text + "'.");
        }

        private void Expect(string symbol)
        {
            if (Peek.Kind != Kind.Symbol || Peek.Text != symbol)
            {
                throw new FormatException("Expected '" + symbol + "' in SQL filter, found '" + Peek.Text + "'.");
            }
            _pos++;
        }

        private static bool IsNumber(object value)
        {
            return value is Enum || (value is IConvertible && !(value is string) && !(value is bool) && !(value is char));
        }

        private static bool Compare(object left, string op, object right)
        {
            if (left == null || right == null)
            {
                return false;
            }

            int order;
            if (IsNumber(left) && IsNumber(right))
            {
                order = Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
            }
            else if (left is string && right is string)
            {
                order = string.CompareOrdinal((string)left, (string)right);
            }
            else if (left is bool && IsNumber(right))
            {
                order = ((bool)left ? 1.0 : 0.0).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
            }
            else
            {
                return op == "<>" || op == "!=";
            }

            switch (op)
            {
                case "=": return order == 0;
                case "<>":
                case "!=": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        private static bool Like(string value, string pattern)
        {
            StringBuilder regex = new StringBuilder("^");
            foreach (char c in pattern)
            {
                if (c == '%')
                {
                    regex.Append(".*");
                }
                else if (c == '_')
                {
                    regex.Append('.');
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            regex.Append('$');
            // RegexOptions.IgnoreCase folds every letter, whereas SQLite's LIKE by default ignores
            // case only for ASCII letters. An ESCAPE clause is not read either.
            return Regex.IsMatch(value, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
