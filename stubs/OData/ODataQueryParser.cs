// Part of the Web API OData v3 stand-in: parses $filter and $orderby with Microsoft.OData.Core 7 and turns its nodes into ODataLib v3's semantic tree.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.OData;
using Microsoft.Data.OData.Query;
using Microsoft.Data.OData.Query.SemanticAst;
using Microsoft.OData.Edm;
using U = Microsoft.OData.UriParser;

namespace System.Web.Http.OData.Query
{
    internal static class ODataQueryParser
    {
        private static readonly string[] DateTimeFormats =
        {
            "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF"
        };

        static ODataQueryParser()
        {
            // OData v3's substringof(s1, s2), which OData v4 dropped.
            var core = EdmCoreModel.Instance;
            U.CustomUriFunctions.AddCustomUriFunction("substringof",
                new U.FunctionSignatureWithReturnType(core.GetBoolean(true), core.GetString(true), core.GetString(true)));
        }

        public static (FilterClause Filter, IList<OrderByNode> OrderBy) Parse(Type elementClrType, string filter, string orderBy)
        {
            var model = ClrEdmModel.For(elementClrType);
            var options = new Dictionary<string, string>();
            if (filter != null)
            {
                options["$filter"] = V4Literals("$filter", filter);
            }

            if (orderBy != null)
            {
                options["$orderby"] = V4Literals("$orderby", orderBy);
            }

            var parser = new U.ODataQueryOptionParser(model.Model, model.RootType, null, options);
            var translator = new Translator(model);

            FilterClause filterClause = null;
            if (filter != null)
            {
                var clause = Run("$filter", filter, parser.ParseFilter);
                filterClause = new FilterClause(Run("$filter", filter, () => translator.Translate(clause.Expression)));
            }

            List<OrderByNode> orderByNodes = null;
            if (orderBy != null)
            {
                var clause = Run("$orderby", orderBy, parser.ParseOrderBy);
                orderByNodes = Run("$orderby", orderBy, () => translator.Translate(clause));
            }

            return (filterClause, orderByNodes);
        }

        private static T Run<T>(string option, string text, Func<T> parse)
            where T : class
        {
            T result;
            try
            {
                result = parse();
            }
            catch (Exception e) when (!(e is ODataException))
            {
                throw new ODataException($"The query option {option} '{text}' is not valid: {e.Message}", e);
            }

            return result ?? throw new ODataException($"The query option {option} is empty.");
        }

        private sealed class Translator
        {
            private readonly ClrEdmModel _model;

            public Translator(ClrEdmModel model)
            {
                _model = model;
            }

            public List<OrderByNode> Translate(U.OrderByClause clause)
            {
                var nodes = new List<OrderByNode>();
                for (; clause != null; clause = clause.ThenBy)
                {
                    var direction = clause.Direction == U.OrderByDirection.Descending ? OrderByDirection.Descending : OrderByDirection.Ascending;
                    var expression = Translate(clause.Expression);
                    nodes.Add(clause.Expression is U.SingleValuePropertyAccessNode property
                        ? new OrderByPropertyNode(property.Property, direction, expression)
                        : new OrderByExpressionNode(direction, expression));
                }

                return nodes;
            }

            public SingleValueNode Translate(U.QueryNode node)
            {
                switch (node)
                {
                    case U.ResourceRangeVariableReferenceNode variable when variable.Name == "$it":
                        return new EntityRangeVariableReferenceNode();
                    case U.SingleValuePropertyAccessNode property:
                        return Property(property.Source, property.Property);
                    case U.SingleComplexNode complex:
                        return Property(complex.Source, complex.Property);
                    case U.ConstantNode constant:
                        return new ConstantNode(constant.Value);
                    case U.ConvertNode convert:
                        return new ConvertNode(Translate(convert.Source), convert.TypeReference);
                    case U.BinaryOperatorNode binary:
                        var left = Translate(binary.Left);
                        var right = Translate(binary.Right);
                        var kind = BinaryKind(binary.OperatorKind);
                        return new BinaryOperatorNode(kind, MatchConstant(left, right), MatchConstant(right, left));
                    case U.UnaryOperatorNode unary:
                        return new UnaryOperatorNode(unary.OperatorKind == U.UnaryOperatorKind.Not ? UnaryOperatorKind.Not : UnaryOperatorKind.Negate, Translate(unary.Operand));
                    case U.SingleValueFunctionCallNode function:
                        return new SingleValueFunctionCallNode(function.Name, function.Parameters.Select(p => (QueryNode)Translate(p)).ToList());
                    // Any node not matched above makes this parser throw, among them single
                    // navigation properties (such as Customer/Name) and the any and all operators;
                    // Web API OData v3's own parser accepts both of these in $filter.
                    default:
                        throw new ODataException($"The query uses {Describe(node)}, which is not supported here.");
                }
            }

            private SingleValueNode Property(U.QueryNode source, IEdmProperty property)
            {
                var clrProperty = _model.ClrProperty(property)
                    ?? throw new ODataException($"The property '{property.Name}' cannot be queried.");
                return new SingleValuePropertyAccessNode(Translate(source), property, clrProperty);
            }

            // A constant compared with a property is given the property's CLR type where only the literal's spelling
            // differs (a date read as Edm.DateTimeOffset or Edm.Date for a DateTime property), as OData v3 gives it.
            private static SingleValueNode MatchConstant(SingleValueNode node, SingleValueNode other)
            {
                var constant = node as ConstantNode ?? (node as ConvertNode)?.Source as ConstantNode;
                var property = other as SingleValuePropertyAccessNode ?? (other as ConvertNode)?.Source as SingleValuePropertyAccessNode;
                if (constant == null || property == null)
                {
                    return node;
                }

                var target = Nullable.GetUnderlyingType(property.ClrProperty.PropertyType) ?? property.ClrProperty.PropertyType;
                var value = MatchDate(constant.Value, target);
                return value == null || value.GetType() == target ? new ConstantNode(value) : node;
            }

            private static object MatchDate(object value, Type target)
            {
                if (target == typeof(DateTime))
                {
                    switch (value)
                    {
                        case DateTimeOffset offset:
                            return offset.DateTime;
                        case Date date:
                            return new DateTime(date.Year, date.Month, date.Day);
                    }
                }
                else if (target == typeof(DateTimeOffset))
                {
                    switch (value)
                    {
                        case DateTime dateTime:
                            return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), TimeSpan.Zero);
                        case Date date:
                            return new DateTimeOffset(date.Year, date.Month, date.Day, 0, 0, 0, TimeSpan.Zero);
                    }
                }

                return value;
            }

            private static BinaryOperatorKind BinaryKind(U.BinaryOperatorKind kind)
            {
                switch (kind)
                {
                    case U.BinaryOperatorKind.Or: return BinaryOperatorKind.Or;
                    case U.BinaryOperatorKind.And: return BinaryOperatorKind.And;
                    case U.BinaryOperatorKind.Equal: return BinaryOperatorKind.Equal;
                    case U.BinaryOperatorKind.NotEqual: return BinaryOperatorKind.NotEqual;
                    case U.BinaryOperatorKind.GreaterThan: return BinaryOperatorKind.GreaterThan;
                    case U.BinaryOperatorKind.GreaterThanOrEqual: return BinaryOperatorKind.GreaterThanOrEqual;
                    case U.BinaryOperatorKind.LessThan: return BinaryOperatorKind.LessThan;
                    case U.BinaryOperatorKind.LessThanOrEqual: return BinaryOperatorKind.LessThanOrEqual;
                    case U.BinaryOperatorKind.Add: return BinaryOperatorKind.Add;
                    case U.BinaryOperatorKind.Subtract: return BinaryOperatorKind.Subtract;
                    case U.BinaryOperatorKind.Multiply: return BinaryOperatorKind.Multiply;
                    case U.BinaryOperatorKind.Divide: return BinaryOperatorKind.Divide;
                    case U.BinaryOperatorKind.Modulo: return BinaryOperatorKind.Modulo;
                    default: throw new ODataException($"The operator '{kind}' is not supported here.");
                }
            }

            private static string Describe(U.QueryNode node)
            {
                switch (node)
                {
                    case U.AnyNode _: return "'any'";
                    case U.AllNode _: return "'all'";
                    case U.InNode _: return "'in'";
                    case U.CollectionNode _: return "a collection as a single value";
                    default: return $"a {node.Kind} expression";
                }
            }
        }

        // Rewrites OData v3's prefixed literals datetime'...', datetimeoffset'...' and guid'...' into OData v4's spelling
        // (Microsoft.OData.Core 7 reads no such prefixes); string literals are left as they are.
        private static string V4Literals(string option, string text)
        {
            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length;)
            {
                var c = text[i];
                if (c == '\'')
                {
                    var end = i + 1;
                    while (end < text.Length && !(text[end] == '\'' && (end + 1 == text.Length || text[end + 1] != '\'')))
                    {
                        end += text[end] == '\'' ? 2 : 1;
                    }

                    end = Math.Min(end + 1, text.Length);
                    result.Append(text, i, end - i);
                    i = end;
                }
                else if (char.IsLetter(c) && (i == 0 || !(char.IsLetterOrDigit(text[i - 1]) || text[i - 1] == '_' || text[i - 1] == '.' || text[i - 1] == '/')))
                {
                    var end = i;
                    while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                    {
                        end++;
                    }

                    var word = text.Substring(i, end - i).ToLowerInvariant();
                    var close = end < text.Length && text[end] == '\'' ? text.IndexOf('\'', end + 1) : -1;
                    if (close > 0 && (word == "datetime" || word == "datetimeoffset" || word == "guid"))
                    {
                        result.Append(V4Literal(option, word, text.Substring(end + 1, close - end - 1)));
                        i = close + 1;
                    }
                    else
                    {
                        result.Append(text, i, end - i);
                        i = end;
                    }
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }

            return result.ToString();
        }

        private static string V4Literal(string option, string prefix, string value)
        {
            switch (prefix)
            {
                case "datetime":
                    if (DateTime.TryParseExact(value, DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
                    {
                        return dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "Z";
                    }

                    throw new ODataException($"The query option {option} has datetime'{value}', which is not a datetime of the form yyyy-mm-ddThh:mm[:ss[.fffffff]].");
                case "datetimeoffset":
                    if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var offset))
                    {
                        return offset.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                    }

                    throw new ODataException($"The query option {option} has datetimeoffset'{value}', which is not a datetimeoffset.");
                default:
                    if (Guid.TryParseExact(value, "D", out var guid))
                    {
                        return guid.ToString("D");
                    }

                    throw new ODataException($"The query option {option} has guid'{value}', which is not a guid of the form dddddddd-dddd-dddd-dddd-dddddddddddd.");
            }
        }
    }
}
