/*
 * Turns OData query options into parts of an LLBLGen dynamic query. BuildODataQueryMapping must
 * run first: it builds the $filter predicate from the shared property map and records which mapped
 * properties the query uses and whether the filter went fully to SQL. AppendODataRelatedJoins and
 * AppendODataRelatedWhereFilter then add that state's joins and predicate to a query.
 * ApplyODataPaging pushes ordering and paging into SQL only when every condition allows it, and
 * otherwise leaves the query for OData to page in memory. CalculateInlineCountBeforePaging hands
 * the unpaged total back through the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System.Web.Http.OData.Query;
using System.Linq.Expressions;
using Microsoft.Data.OData.Query;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class ODataQueryHelper<T>
    {
        // _mappedODataProperties will contain all the mapped OData property this query uses everywhere that the query uses them.
        // E.g. within the Filter, the OrderBy AND the Select properties.
        private IList<string> _mappedODataProperties;

        // ODATA Fields
        private bool _isODataFilterFullyMappedToSql;

        /// <summary>
        /// Static per closed type T, so every helper for the same T shares one map, keyed by OData
        /// property path such as "Customer/Name".
        /// </summary>
        protected static readonly PropertyMapCache<T> PropertyMapCache = new PropertyMapCache<T>();
        protected IPredicate ODataPredicate { get; private set; }

        protected ApiODataQueryOptions<T> Options { get; private set; }

        protected void BuildODataQueryMapping(ODataQueryOptions options)
        {
            // Options becomes null when the passed options are not ApiODataQueryOptions<T>;
            // ApplyODataPaging then returns the query untouched and
            // CalculateInlineCountBeforePaging does nothing.
            Options = options as ApiODataQueryOptions<T>;
            ODataPredicate = ODataFilterPredicateBuilder.BuildODataFilterPredicate(options, PropertyMapCache, out var mappedOdataProperties, out _isODataFilterFullyMappedToSql);
            _mappedODataProperties = mappedOdataProperties;
        }

        /// <summary>
        /// Turns a lambda such as x =&gt; x.Customer.Name into the path "Customer/Name", the same
        /// form used as keys in PropertyMapCache.
        /// </summary>
        protected static string GetFullODataPropertyPathName<TProp>(Expression<Func<T, TProp>> memberExpression)
        {
            return BuildODataPropertyPath(memberExpression.Body as MemberExpression);
        }

        private static string BuildODataPropertyPath(MemberExpression memberExpr)
        {
            if (memberExpr == null)
            {
                throw new ArgumentException("Lambda must return a property.");
            }

            // Recursion walks inward until the member's owner is T itself: for x.Customer.Name it
            // recurses on x.Customer, whose owner is T, giving "Customer" and then
            // "Customer/Name". A step that is not a member access reaches the null check above and
            // throws.
            if (memberExpr.Expression.Type == typeof(T))
            {
                return memberExpr.Member.Name;
            }

            var baseExpression = memberExpr.Expression as MemberExpression;
            return string.Format("{0}/{1}", BuildODataPropertyPath(baseExpression), memberExpr.Member.Name);
        }

        /// <summary>
        /// Aggregate feeds each join's result into the next one, so joins follow the order of the
        /// mapped properties, and properties with no Join are skipped. The cache indexer throws
        /// KeyNotFoundException for a name it does not hold.
        /// </summary>
        protected IJoinOperand AppendODataRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            //We need to sequentially update the current join operand with each additional join, as joins must 
            //be appended in the correct sequence.
            return (_mappedODataProperties ?? Array.Empty<string>())
                .Select(mappedODataProperty => PropertyMapCache[mappedODataProperty].Join)
                .Where(operation => operation != null)
                .Aggregate(currentJoinOperand, (current, operation) => operation(factory, current));
        }

        /// <summary>
        /// ODataPredicate comes from BuildODataQueryMapping, which must have run before this is
        /// called.
        /// </summary>
        protected DynamicQuery<TDto> AppendODataRelatedWhereFilter<TDto>(DynamicQuery<TDto> query)
        {
            return query.AndWhere(ODataPredicate);
        }

        /// <summary>
        /// Also true when no properties were mapped at all.
        /// </summary>
        private bool NoAdditionalJoinsRequired()
        {
            return (_mappedODataProperties ?? Array.Empty<string>())
                .Select(mappedODataProperty => PropertyMapCache[mappedODataProperty].Join)
                .All(operation => operation == null);
        }

        /// <summary>
        /// CanSort is false only when $orderby was given but could not be turned into an SQL sort
        /// clause.
        /// </summary>
        private class SortProps
        {
            public SortProps(bool isSortRequested, ISortClause sortClause = null)
            {
                IsSortRequested = isSortRequested;
                SortClause = sortClause;
            }

            public bool IsSortRequested { get; }
            public ISortClause SortClause { get; }

            public bool CanSort()
            {
                return !IsSortRequested || SortClause != null;
            }
        }

        protected DynamicQuery<TDto> ApplyODataPaging<TDto>(DynamicQuery<TDto> query, params ISortClause[] defaultSortClauses)
        {
            bool IsTopValid() => (Options.Top?.Value ?? 0) > 0;
            // LLBLGen pages by page number and size, so skip must be a whole multiple of top: skip
            // 40 with top 20 passes, skip 30 with top 20 does not. The || chain below evaluates
            // this only after IsTopValid, so Top.Value is non-zero here.
            bool IsSkipValidForLlblgen() => (Options.Skip?.Value ?? 0) % Options.Top.Value == 0;

            if (Options == null)
            {
                return query;
            }

            SortProps sortProps = MapOrderByIfFullyMappedToSqlAndSortingEnabled();

            // Any failed condition returns the query without setting PagingAppliedDirectly, so
            // OData still does the sorting and paging itself.
            if (!sortProps.CanSort() || 
                !_isODataFilterFullyMappedToSql ||
                !IsTopValid() ||
                !IsSkipValidForLlblgen() || 
                !NoAdditionalJoinsRequired())
            {
                return query;
            }

            // A requested $orderby wins, and the default sort clauses apply only when none was
            // given.
            if (sortProps.IsSortRequested)
            {
                query = query.OrderBy(sortProps.SortClause);
            }
            else if (defaultSortClauses != null && defaultSortClauses.Length > 0)
            {
                query = query.OrderBy(defaultSortClauses);
            }
            //This block is very important we are direclty applying paging after this point
            // and setting this flag will "instruct" ODataAPI to just bypass its butt an use resultset as is.
            Options.PagingAppliedDirectly = true; 
            // Page numbers start at 1: skip 40, top 20 gives 40/20+1 = 3, which is rows 41 to 60.
            int pageNo = (Options.Skip?.Value ?? 0) / Options.Top.Value + 1; 
            query = query.Page(pageNo, Options.Top.Value);

            return query;
        }

        /// <summary>
        /// Returns SortProps(true) with no clause when there are several order-by nodes, when the
        /// node is not a property, or when the property is unmapped or not sortable;
        /// ApplyODataPaging then declines SQL paging.
        /// </summary>
        private SortProps MapOrderByIfFullyMappedToSqlAndSortingEnabled()
        {
            var orderByNodes = Options.OrderBy?.OrderByNodes.ToArray();
            if (!(orderByNodes?.Length > 0))
            {
                return new SortProps(false);
            }

            if (!(orderByNodes.Length == 1 && orderByNodes[0] is OrderByPropertyNode headOrderNode))
            {
                // We can only sort on a single property at this time
                return new SortProps(true);
            }

            // The cast expects the single order-by expression to be a property access node; any
            // other node type makes it throw InvalidCastException.
            var oDataPropertyName = ODataFilterPredicateBuilder.BuildPropertyName((Microsoft.Data.OData.Query.SemanticAst.SingleValuePropertyAccessNode)headOrderNode.OrderByClause.Expression);
            PropertyMapCache.TryGetEntry(oDataPropertyName, out var propertyMappingValue);

            if (propertyMappingValue == null || !propertyMappingValue.AllowSorting)
            {
                // not supported, force the sorting down to the client
                return new SortProps(true);
            }

            IEntityField2 sortField = propertyMappingValue.EntityField;
            ISortClause sortClause = headOrderNode.Direction == OrderByDirection.Descending
                ? SortClauseProducers.Descending(sortField)
                : SortClauseProducers.Ascending(sortField);

            return new SortProps(true, sortClause);
        }

        /// <summary>
        /// Only recorded when Options exists.
        /// </summary>
        protected void CalculateInlineCountBeforePaging(int count)
        {
            if (Options != null)
            {
                Options.PrePagedInlineCount = count;
            }
        }
    }
}
