// Stand-in for DevExpress.Data.Filtering criteria-language parsing (CriteriaOperator.Parse): the subset the project
// passes: positional ? parameters, And/Or/Not (any case, also && || !), = == != <> < <= > >=, In (...), Is [Not] Null,
// Like, parentheses, numbers, 'strings', #dates#, True/False/Null, [bracketed] or dotted property paths, and the
// aggregates [Collection][cond].Agg(expr) and [<Class>][cond].Agg(expr).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DevExpress.Data.Filtering
{
    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message)
        {
        }
    }

    internal sealed class CriteriaParser
    {
        private readonly string text;
        private readonly object[] parameters;
        private int pos;
        private int nextParameter;

        private CriteriaParser(string text, object[] parameters)
        {
            this.text = text;
            this.parameters = parameters ?? new object[0];
        }

        /// <summary>
        /// Arithmetic operators, function calls such as Len(A) and the ^ parent reference are
        /// accepted by DevExpress but not by this parser, so each ends in a
        /// CriteriaParserException: "A + 1" stops after A and fails as unexpected text, and "^.X"
        /// fails on the '^'.
        /// </summary>
        public static CriteriaOperator Parse(string criteria, object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteria)) return null;
            var parser = new CriteriaParser(criteria, parameters);
            var result = parser.ParseOr();
            parser.SkipSpaces();
            if (parser.pos < parser.text.Length) throw parser.Error("unexpected text");
            return result;
        }

        private CriteriaParserException Error(string what)
        {
            return new CriteriaParserException(string.Format("Criteria '{0}': {1} at position {2}", text, what, pos));
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        private bool TrySymbol(string symbol)
        {
            SkipSpaces();
            if (string.CompareOrdinal(text, pos, symbol, 0, symbol.Length) != 0) return false;
            pos += symbol.Length;
            return true;
        }

        private void Expect(string symbol)
        {
            if (!TrySymbol(symbol)) throw Error("expected '" + symbol + "'");
        }

        private bool TryKeyword(string keyword)
        {
            SkipSpaces();
            int end = pos + keyword.Length;
            if (end > text.Length || string.Compare(text, pos, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            if (end < text.Length && IsIdentifierChar(text[end])) return false;
            pos = end;
            return true;
        }

        private static bool IsIdentifierChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        private CriteriaOperator ParseOr()
        {
            var operands = new List<CriteriaOperator> { ParseAnd() };
            while (TryKeyword("Or") || TrySymbol("||")) operands.Add(ParseAnd());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.Or, operands);
        }

        private CriteriaOperator ParseAnd()
        {
            var operands = new List<CriteriaOperator> { ParseNot() };
            while (TryKeyword("And") || TrySymbol("&&")) operands.Add(ParseNot());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.And, operands);
        }

        private CriteriaOperator ParseNot()
        {
            SkipSpaces();
            if (TryKeyword("Not")) return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            if (pos + 1 < text.Length && text[pos] == '!' && text[pos + 1] != '=')
            {
                pos++;
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            }
            return ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            var left = ParseUnary();
            if (TrySymbol("==") || TrySymbol("=")) return new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Equal);
            if (TrySymbol("!=") || TrySymbol("<>")) return new BinaryOperator(left, ParseUnary(), BinaryOperatorType.NotEqual);
            if (TrySymbol("<=")) return new BinaryOperator(left, ParseUnary(), BinaryOperatorType.LessOrEqual);
            if (TrySymbol(">=")) return new BinaryOperator(left, ParseUnary(), BinaryOperatorType.GreaterOrEqual);
            if (TrySymbol("<")) return new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Less);
            if (TrySymbol(">")) return new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Greater);
            if (TryKeyword("Like")) return new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Like);
            if (TryKeyword("In"))
            {
                Expect("(");
                var items = new List<CriteriaOperator>();
                if (!TrySymbol(")"))
                {
                    do items.Add(ParseUnary()); while (TrySymbol(","));
                    Expect(")");
                }
                return new InOperator(left, items);
            }
            if (TryKeyword("Is"))
            {
                bool not = TryKeyword("Not");
                if (!TryKeyword("Null")) throw Error("expected 'Null'");
                var isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return not ? (CriteriaOperator)new UnaryOperator(UnaryOperatorType.Not, isNull) : isNull;
            }
            return left;
        }

        private CriteriaOperator ParseUnary()
        {
            SkipSpaces();
            if (pos < text.Length && text[pos] == '-' && !(pos + 1 < text.Length && char.IsDigit(text[pos + 1])))
            {
                pos++;
                return new UnaryOperator(UnaryOperatorType.Minus, ParseUnary());
            }
            return ParsePrimary();
        }

        private CriteriaOperator ParsePrimary()
        {
            SkipSpaces();
            if (pos >= text.Length) throw Error("unexpected end");
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (c == '?')
            {
                pos++;
                if (nextParameter >= parameters.Length) throw Error("more '?' than parameters");
                return new OperandValue(parameters[nextParameter++]);
            }
            if (c == '\'') return new OperandValue(ReadString());
            if (c == '#') return new OperandValue(ReadDate());
            if (char.IsDigit(c) || c == '-' || c == '.') return new OperandValue(ReadNumber());
            if (c == '[')
            {
                if (pos + 1 < text.Length && text[pos + 1] == '<')
                {
                    int close = text.IndexOf(">]", pos, StringComparison.Ordinal);
                    if (close < 0) throw Error("unterminated [<class>]");
                    string typeName = text.Substring(pos + 2, close - pos - 2).Trim();
                    pos = close + 2;
                    var join = new JoinOperand { JoinTypeName = typeName };
                    ParseAggregateTail(join, true);
                    return join;
                }
                int end = text.IndexOf(']', pos);
                if (end < 0) throw Error("unterminated [property]");
                var bracketed = new OperandProperty(text.Substring(pos + 1, end - pos - 1).Trim());
                pos = end + 1;
                return PropertyOrAggregate(bracketed);
            }
            if (TryKeyword("True")) return new OperandValue(true);
            if (TryKeyword("False")) return new OperandValue(false);
            if (TryKeyword("Null")) return new OperandValue(null);
            if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                while (pos < text.Length && (IsIdentifierChar(text[pos]) || (text[pos] == '.' && pos + 1 < text.Length && (char.IsLetter(text[pos + 1]) || text[pos + 1] == '_')))) pos++;
                return PropertyOrAggregate(new OperandProperty(text.Substring(start, pos - start)));
            }
            throw Error("unexpected '" + c + "'");
        }

        private CriteriaOperator PropertyOrAggregate(OperandProperty property)
        {
            SkipSpaces();
            if (pos >= text.Length || text[pos] != '[') return property;
            var aggregate = new AggregateOperand { CollectionProperty = property };
            ParseAggregateTail(aggregate, false);
            return aggregate;
        }

        // [condition].Aggregate(expression) after the collection or [<Class>].
        private void ParseAggregateTail(AggregateOperand aggregate, bool conditionRequired)
        {
            if (TrySymbol("["))
            {
                if (!TrySymbol("]"))
                {
                    aggregate.Condition = ParseOr();
                    Expect("]");
                }
            }
            else if (conditionRequired)
            {
                throw Error("expected '['");
            }
            Expect(".");
            SkipSpaces();
            int start = pos;
            while (pos < text.Length && IsIdentifierChar(text[pos])) pos++;
            Aggregate type;
            if (!Enum.TryParse(text.Substring(start, pos - start), true, out type)) throw Error("unknown aggregate");
            aggregate.AggregateType = type;
            Expect("(");
            if (!TrySymbol(")"))
            {
                aggregate.AggregatedExpression = ParseOr();
                Expect(")");
            }
        }

        private string ReadString()
        {
            var sb = new System.Text.StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= text.Length) throw Error("unterminated string");
                char c = text[pos++];
                if (c == '\'')
                {
                    if (pos < text.Length && text[pos] == '\'')
                    {
                        sb.Append('\'');
                        pos++;
                        continue;
                    }
                    return sb.ToString();
                }
                sb.Append(c);
            }
        }

        private DateTime ReadDate()
        {
            int end = text.IndexOf('#', pos + 1);
            if (end < 0) throw Error("unterminated date");
            string s = text.Substring(pos + 1, end - pos - 1);
            pos = end + 1;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A number with a fractional part comes back as decimal here, while DevExpress reads one
        /// without a suffix as double; type suffixes such as m or L are not read, so "1.5m" yields
        /// 1.5 and Parse then rejects the "m" as unexpected text.
        /// </summary>
        private object ReadNumber()
        {
            int start = pos;
            if (text[pos] == '-') pos++;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
            string s = text.Substring(start, pos - start);
            int i;
            long l;
            decimal d;
            if (int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i)) return i;
            if (long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l)) return l;
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) return d;
            throw Error("bad number '" + s + "'");
        }
    }
}
