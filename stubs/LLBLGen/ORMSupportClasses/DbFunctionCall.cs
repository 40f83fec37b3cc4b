// Stand-in for the LLBLGen Pro runtime's DbFunctionCall: a SQL expression with {0}, {1}... standing for its arguments.
// The SQL is parsed once into a small evaluator: numbers, text, + - * /, CASE [x] WHEN .. THEN .. ELSE .. END, CAST(x AS type),
// DATEPART/YEAR/MONTH/DAY, ISNULL/COALESCE, ABS, and the aggregates SUM, MAX, MIN, COUNT, AVG over an aggregated row's rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public class DbFunctionCall : IExpression, IEvaluable
    {
        private readonly object[] _arguments;
        private readonly Func<QueryRow, object> _evaluate;

        public DbFunctionCall(string functionName, params object[] parameters)
        {
            FunctionName = functionName ?? throw new ArgumentNullException(nameof(functionName));
            _arguments = parameters ?? new object[0];
            // A plain function name (no pattern) applies to the arguments in order.
            var pattern = functionName.Contains("{") || functionName.Contains("(") ? functionName
                : functionName + "(" + string.Join(", ", _arguments.Select((_, i) => "{" + i + "}")) + ")";
            // LLBLGen Pro puts the function text into the SQL it sends, so the database evaluates
            // it. This stub instead parses it here at construction and throws
            // NotSupportedException for syntax or functions its parser does not know, such as a
            // bare column name.
            var parser = new SqlExpressionParser(pattern, _arguments);
            _evaluate = parser.ParseAll();
            IsAggregate = parser.TopIsAggregate;
        }

        public string FunctionName { get; }

        /// <summary>True when the expression aggregates rows (SUM(...), MAX(...), ...) rather than reading one row.</summary>
        internal bool IsAggregate { get; }

        /// <summary>The expression as a field of that name, for Select().</summary>
        public EntityField2 As(string alias) => new EntityField2(alias, this).As(alias);

        /// <summary>
        /// The stub evaluates the expression in process against one QueryRow, or against that row's
        /// group for aggregates, where LLBLGen Pro leaves evaluation to the database.
        /// </summary>
        object IEvaluable.Evaluate(QueryRow row) => _evaluate(row);

        IEnumerable<EntityField2> IEvaluable.Fields => _arguments.OfType<IExpression>().SelectMany(QueryRow.FieldsOf);
    }

    /// <summary>Recursive descent over the SQL text; each node becomes a function of the row.</summary>
    internal sealed class SqlExpressionParser
    {
        private static readonly HashSet<string> Aggregates = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "SUM", "MAX", "MIN", "COUNT", "AVG" };
        private readonly List<string> _tokens = new List<string>();
        private readonly object[] _arguments;
        private readonly string _text;
        private int _pos;
        private int _aggregateDepth;

        public SqlExpressionParser(string text, object[] arguments)
        {
            _text = text;
            _arguments = arguments;
            Tokenize(text);
        }

        /// <summary>True when an aggregate appears outside any other aggregate: the expression is computed per group of rows.</summary>
        public bool TopIsAggregate { get; private set; }

        public Func<QueryRow, object> ParseAll()
        {
            var result = Expr();
            if (_pos < _tokens.Count)
                throw Error($"unexpected '{_tokens[_pos]}'");
            return result;
        }

        private void Tokenize(string text)
        {
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                var start = i;
                if (c == '{')
                    i = text.IndexOf('}', i) + 1;
                else if (c == '\'')
                {
                    i++;
                    while (i < text.Length && !(text[i] == '\'' && (i + 1 >= text.Length || text[i + 1] != '\''))) i += text[i] == '\'' ? 2 : 1;
                    i++;
                }
                else if (char.IsDigit(c) || c == '.')
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                else if (char.IsLetter(c) || c == '_' || c == '[')
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '[' || text[i] == ']')) i++;
                else if ((c == '<' || c == '>' || c == '!') && i + 1 < text.Length && (text[i + 1] == '=' || text[i + 1] == '>'))
                    i += 2;
                else
                    i++;
                if (i <= start)
                    throw Error("unclosed '{'");
                _tokens.Add(text.Substring(start, i - start));
            }
        }

        private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;
        private bool IsWord(string word) => string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase);

        private void Expect(string token)
        {
            if (!IsWord(token))
                throw Error($"expected '{token}' but found '{Peek ?? "the end"}'");
            _pos++;
        }

        private NotSupportedException Error(string what) => new NotSupportedException($"DbFunctionCall \"{_text}\": {what}");

        private Func<QueryRow, object> Expr()
        {
            var left = Term();
            while (Peek == "+" || Peek == "-")
            {
                var op = _tokens[_pos++] == "+" ? ArithmeticOperator.Add : ArithmeticOperator.Subtract;
                var l = left;
                var r = Term();
                left = row => ArithmeticExpression.Compute(op, l(row), r(row));
            }
            return left;
        }

        private Func<QueryRow, object> Term()
        {
            var left = Unary();
            while (Peek == "*" || Peek == "/")
            {
                var op = _tokens[_pos++] == "*" ? ArithmeticOperator.Multiply : ArithmeticOperator.Divide;
                var l = left;
                var r = Unary();
                left = row => ArithmeticExpression.Compute(op, l(row), r(row));
            }
            return left;
        }

        private Func<QueryRow, object> Unary()
        {
            if (Peek == "-")
            {
                _pos++;
                var inner = Unary();
                return row => ArithmeticExpression.Compute(ArithmeticOperator.Multiply, -1m, inner(row));
            }
            return Primary();
        }

        private Func<QueryRow, object> Primary()
        {
            var token = Peek ?? throw Error("unexpected end");
            _pos++;
            if (token.StartsWith("{"))
            {
                var index = int.Parse(token.Substring(1, token.Length - 2), CultureInfo.InvariantCulture);
                if (index >= _arguments.Length)
                    throw Error($"{token} has no argument");
                var argument = _arguments[index];
                return argument is IExpression e ? (Func<QueryRow, object>)(row => row.Evaluate(e)) : (row => argument);
            }
            if (char.IsDigit(token[0]) || token[0] == '.')
            {
                object number = token.Contains(".") ? (object)decimal.Parse(token, CultureInfo.InvariantCulture) : int.Parse(token, CultureInfo.InvariantCulture);
                return row => number;
            }
            if (token[0] == '\'')
            {
                var text = token.Substring(1, token.Length - 2).Replace("''", "'");
                return row => text;
            }
            if (token == "(")
            {
                var inner = Expr();
                Expect(")");
                return inner;
            }
            if (token.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                return row => null;
            if (token.Equals("CASE", StringComparison.OrdinalIgnoreCase))
                return Case();
            if (Peek == "(")
                return Function(token.ToUpperInvariant());
            throw Error($"unexpected '{token}'");
        }

        /// <summary>CASE [value] WHEN a THEN x ... [ELSE y] END; a searched CASE compares each WHEN with true.</summary>
        private Func<QueryRow, object> Case()
        {
            var subject = IsWord("WHEN") ? null : Expr();
            var branches = new List<KeyValuePair<Func<QueryRow, object>, Func<QueryRow, object>>>();
            while (IsWord("WHEN"))
            {
                _pos++;
                var when = subject == null ? Condition() : Expr();
                Expect("THEN");
                branches.Add(new KeyValuePair<Func<QueryRow, object>, Func<QueryRow, object>>(when, Expr()));
            }
            Func<QueryRow, object> otherwise = row => null;
            if (IsWord("ELSE"))
            {
                _pos++;
                otherwise = Expr();
            }
            Expect("END");
            return row =>
            {
                var value = subject?.Invoke(row);
                foreach (var branch in branches)
                {
                    var test = branch.Key(row);
                    if (subject == null ? test is bool b && b : ValueComparer.Compare(value, test) == 0)
                        return branch.Value(row);
                }
                return otherwise(row);
            };
        }

        /// <summary>a = b, a &lt;&gt; b, a &lt; b ..., a IS [NOT] NULL, as true or false.</summary>
        private Func<QueryRow, object> Condition()
        {
            var left = Expr();
            if (IsWord("IS"))
            {
                _pos++;
                var negate = IsWord("NOT");
                if (negate) _pos++;
                Expect("NULL");
                return row => (ValueComparer.Normalize(left(row)) == null) != negate;
            }
            var op = Peek;
            _pos++;
            var right = Expr();
            return row =>
            {
                var c = ValueComparer.Compare(left(row), right(row));
                if (c == null) return false;
                switch (op)
                {
                    case "=": return c == 0;
                    case "<>": case "!=": return c != 0;
                    case "<": return c < 0;
                    case "<=": return c <= 0;
                    case ">": return c > 0;
                    case ">=": return c >= 0;
                    default: throw Error($"unknown comparison '{op}'");
                }
            };
        }

        private Func<QueryRow, object> Function(string name)
        {
            Expect("(");
            if (name == "CAST")
            {
                var value = Expr();
                Expect("AS");
                var type = (_tokens[_pos++] ?? string.Empty).Trim('[', ']').ToUpperInvariant();
                // A length or precision after the type is skipped, so CAST(x AS VARCHAR(3)) keeps
                // the whole text and DECIMAL(10,2) does not round, unlike SQL Server.
                if (Peek == "(")
                {
                    while (Peek != ")") _pos++;
                    _pos++;
                }
                Expect(")");
                return row => Cast(value(row), type);
            }
            if (name == "DATEPART")
            {
                var part = (_tokens[_pos++] ?? string.Empty).ToUpperInvariant();
                Expect(",");
                var date = Expr();
                Expect(")");
                return row => DatePart(part, date(row));
            }
            var isAggregate = Aggregates.Contains(name);
            if (isAggregate)
            {
                if (_aggregateDepth == 0)
                    TopIsAggregate = true;
                _aggregateDepth++;
            }
            var args = new List<Func<QueryRow, object>>();
            if (name == "COUNT" && Peek == "*")
            {
                _pos++;
                args.Add(row => 1);
            }
            else if (Peek != ")")
            {
                args.Add(Expr());
                while (Peek == ",")
                {
                    _pos++;
                    args.Add(Expr());
                }
            }
            Expect(")");
            if (isAggregate)
            {
                _aggregateDepth--;
                if (args.Count != 1)
                    throw Error($"{name} takes one argument");
                return row => Aggregate(name, (row.Group ?? new[] { row }).Select(r => args[0](r)));
            }
            switch (name)
            {
                case "YEAR": case "MONTH": case "DAY":
                    return row => DatePart(name, args[0](row));
                // ISNULL here takes any number of arguments, as COALESCE does, where SQL Server's
                // ISNULL takes exactly two.
                case "ISNULL": case "COALESCE":
                    return row => args.Select(a => a(row)).FirstOrDefault(v => ValueComparer.Normalize(v) != null);
                case "ABS":
                    return row => ValueComparer.Normalize(args[0](row)) is decimal d ? Math.Abs(d) : (object)null;
                default:
                    // Functions outside this list and the CAST, DATEPART and aggregate cases throw
                    // here, while SQL Server runs any of its built-in functions.
                    throw Error($"function {name} is not known here");
            }
        }

        private static object Aggregate(string name, IEnumerable<object> values)
        {
            var present = values.Where(v => ValueComparer.Normalize(v) != null).ToList();
            switch (name)
            {
                case "COUNT":
                    return present.Count;
                case "SUM":
                    return present.Count == 0 ? null : (object)present.Sum(v => (decimal)ValueComparer.Normalize(v));
                case "AVG":
                    // AVG returns a decimal, so the average of the integers 1 and 2 is 1.5 here,
                    // where SQL Server's AVG over an int column gives the int 1.
                    return present.Count == 0 ? null : (object)present.Average(v => (decimal)ValueComparer.Normalize(v));
                case "MAX":
                    return present.Count == 0 ? null : present.Aggregate((a, b) => ValueComparer.SortCompare(b, a) > 0 ? b : a);
                default:
                    return present.Count == 0 ? null : present.Aggregate((a, b) => ValueComparer.SortCompare(b, a) < 0 ? b : a);
            }
        }

        private static object DatePart(string part, object value)
        {
            var n = ValueComparer.Normalize(value);
            if (n == null)
                return null;
            var date = n as DateTime? ?? throw new InvalidCastException($"{part} of a value that is not a date ({n})");
            switch (part)
            {
                case "YEAR": case "YY": case "YYYY": return date.Year;
                case "MONTH": case "MM": case "M": return date.Month;
                case "DAY": case "DD": case "D": return date.Day;
                // Only the year, month and day parts are known here, where SQL Server's DATEPART
                // also takes parts such as quarter, week and hour.
                default: throw new NotSupportedException($"DATEPART({part}, ...) is not known here");
            }
        }

        private static object Cast(object value, string type)
        {
            var n = ValueComparer.Normalize(value);
            if (n == null)
                return null;
            switch (type)
            {
                case "BIT": return Convert.ToDecimal(n, CultureInfo.InvariantCulture) != 0;
                case "SMALLINT": return Convert.ToInt16(n, CultureInfo.InvariantCulture);
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so
                // CAST(3.7 AS INT) gives 4 here, while SQL Server truncates it to 3.
                case "INT": return Convert.ToInt32(n, CultureInfo.InvariantCulture);
                case "BIGINT": return Convert.ToInt64(n, CultureInfo.InvariantCulture);
                case "DECIMAL": case "NUMERIC": case "MONEY": return Convert.ToDecimal(n, CultureInfo.InvariantCulture);
                case "FLOAT": return Convert.ToDouble(n, CultureInfo.InvariantCulture);
                case "DATE": return ((DateTime)n).Date;
                case "DATETIME": return Convert.ToDateTime(n, CultureInfo.InvariantCulture);
                case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR":
                    return Convert.ToString(n, CultureInfo.InvariantCulture);
                default: throw new NotSupportedException($"CAST(... AS {type}) is not known here");
            }
        }
    }
}
