// Stand-in for ASP.NET Web API OData v3's $filter, $orderby, $top and $skip options and their order-by nodes (System.Web.Http.OData.Query).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.OData;
using Microsoft.Data.OData.Query;
using Microsoft.Data.OData.Query.SemanticAst;
using Microsoft.OData.Edm;

namespace System.Web.Http.OData.Query
{
    public class FilterQueryOption
    {
        private readonly Type _elementClrType;

        /// <summary>
        /// Unlike the library's public constructor, which takes the raw text and an
        /// ODataQueryContext and parses the filter from that text, this stub's internal constructor
        /// is handed an already parsed FilterClause and the element type.
        /// </summary>
        internal FilterQueryOption(string rawValue, FilterClause filterClause, Type elementClrType)
        {
            RawValue = rawValue;
            FilterClause = filterClause;
            _elementClrType = elementClrType;
        }

        public string RawValue { get; }

        public FilterClause FilterClause { get; }

        public IQueryable ApplyTo(IQueryable query)
        {
            QueryBinder.CheckElementType(query, _elementClrType);
            return QueryBinder.Where(query, FilterClause.Expression);
        }
    }

    public class OrderByQueryOption
    {
        private readonly Type _elementClrType;

        internal OrderByQueryOption(string rawValue, IList<OrderByNode> orderByNodes, Type elementClrType)
        {
            RawValue = rawValue;
            OrderByNodes = orderByNodes;
            _elementClrType = elementClrType;
        }

        public string RawValue { get; }

        public IList<OrderByNode> OrderByNodes { get; }

        public IQueryable ApplyTo(IQueryable query)
        {
            QueryBinder.CheckElementType(query, _elementClrType);
            return QueryBinder.OrderBy(query, OrderByNodes);
        }
    }

    public class TopQueryOption
    {
        /// <summary>
        /// Unlike the library's public constructor, which also takes an ODataQueryContext, this
        /// stub's internal constructor takes only the raw text and parses it at once.
        /// </summary>
        internal TopQueryOption(string rawValue)
        {
            RawValue = rawValue;
            Value = ParseCount("$top", rawValue);
        }

        public string RawValue { get; }

        public int Value { get; }

        public IQueryable ApplyTo(IQueryable query)
        {
            return QueryBinder.Page(query, "Take", Value);
        }

        internal static int ParseCount(string option, string rawValue)
        {
            if (!int.TryParse(rawValue, NumberStyles.None, CultureInfo.InvariantCulture, out var value))
            {
                throw new ODataException($"Invalid value '{rawValue}' for {option} query option found. The {option} query option requires a non-negative integer value.");
            }

            return value;
        }
    }

    public class SkipQueryOption
    {
        internal SkipQueryOption(string rawValue)
        {
            RawValue = rawValue;
            Value = TopQueryOption.ParseCount("$skip", rawValue);
        }

        public string RawValue { get; }

        public int Value { get; }

        public IQueryable ApplyTo(IQueryable query)
        {
            return QueryBinder.Page(query, "Skip", Value);
        }
    }

    public abstract class OrderByNode
    {
        internal OrderByNode(OrderByDirection direction, SingleValueNode expression)
        {
            Direction = direction;
            Expression = expression;
        }

        public OrderByDirection Direction { get; }

        // What the sort key is read from.
        internal SingleValueNode Expression { get; }
    }

    // Ordering by a property, of the resource or of a nested object (Property is the last one of the path).
    public class OrderByPropertyNode : OrderByNode
    {
        internal OrderByPropertyNode(IEdmProperty property, OrderByDirection direction, SingleValueNode expression)
            : base(direction, expression)
        {
            Property = property;
            OrderByClause = new OrderByClause(expression);
        }

        public IEdmProperty Property { get; }

        public OrderByClause OrderByClause { get; }
    }

    // Ordering by anything else (a function of a property).
    internal sealed class OrderByExpressionNode : OrderByNode
    {
        internal OrderByExpressionNode(OrderByDirection direction, SingleValueNode expression)
            : base(direction, expression)
        {
        }
    }
}
