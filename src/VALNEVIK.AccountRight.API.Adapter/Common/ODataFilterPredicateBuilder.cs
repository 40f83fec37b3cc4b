/*
 * Translates the $filter of an OData query into an LLBLGen predicate and keeps only the parts
 * whose properties are found in a property map cache. BuildFilterPredicate walks the filter tree
 * recursively. And and Or nodes combine their children, while comparisons and the
 * startswith/endswith functions become leaf predicates. Each predicate built is recorded in a
 * shared dictionary, so a failed Or can strip its subtree back out and the public method can
 * report which properties were used. A flag passed by reference is cleared whenever part of the
 * filter is dropped.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.OData.Query;
using Microsoft.Data.OData.Query;
using Microsoft.Data.OData.Query.SemanticAst;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public static class ODataFilterPredicateBuilder
    {
        /// <summary>
        /// With no filter this returns null and leaves the flag true. Otherwise the flag stays true
        /// only if every node mapped and a predicate came back, and mappedProperties holds the
        /// distinct paths of surviving leaf entries. For example, "Name eq 'A' and Foo eq 1" with
        /// only Name mapped gives the Name predicate, mappedProperties [Name] and a false flag.
        /// </summary>
        public static IPredicate BuildODataFilterPredicate(this ODataQueryOptions options, IPropertyMapCache propertyMapCache, out IList<string> mappedProperties, out bool filterIsFullyMapped)
        {
            filterIsFullyMapped = true;
            mappedProperties = null;

            if (options == null || options.Filter == null)
                return null;

            var filterOption = options.Filter;
            var filterClause = filterOption.FilterClause;

            var entries = new Dictionary<IPredicate, PredicateNamePair>();

            var predicate = BuildFilterPredicate(filterClause.Expression, propertyMapCache, entries, ref filterIsFullyMapped);
            filterIsFullyMapped = filterIsFullyMapped && predicate != null;
            mappedProperties = entries.Where(predicateNamePair => predicateNamePair.Value.PropertyPath != null).Select(predicateNamePair => predicateNamePair.Value.PropertyPath).Distinct().ToList();

            return predicate;
        }

        /// <summary>
        /// Only startswith and endswith are translated; any other function name yields null, which
        /// the And, Or and top-level checks treat as an unmapped part.
        /// </summary>
        static IPredicate BuildFunctionPredicate(SingleValueFunctionCallNode node, IPropertyMapCache propertyMapCache, IDictionary<IPredicate, PredicateNamePair> entries)
        {
            switch (node.Name)
            {
                case "startswith":
                    return StartsWithAndEndsWithPredicate(node, propertyMapCache, entries, (field, constantNode) => field.StartsWith(constantNode.Value.ToString()));
                case "endswith":
                    return StartsWithAndEndsWithPredicate(node, propertyMapCache, entries, (field, constantNode) => field.EndsWith(constantNode.Value.ToString()));
            }

            return null;
        }

        static IPredicate StartsWithAndEndsWithPredicate(SingleValueFunctionCallNode node, IPropertyMapCache propertyMapCache, IDictionary<IPredicate, PredicateNamePair> entries, Func<IEntityField2, ConstantNode, IPredicate> expressionTransform)
        {
            // SingleOrDefault picks the single property-access argument and the single constant
            // argument; startswith(Name,'A') gives Name on the left and 'A' on the right.
            var left = node.Maybe(n => n.Arguments.OfType<SingleValuePropertyAccessNode>().SingleOrDefault(), null);
            var right = node.Maybe(n => n.Arguments.OfType<ConstantNode>().SingleOrDefault(), null);

            if (left == null)
                return null;

            var propertyName = BuildPropertyName(left);

            // A property missing from the map cache yields null, so the function is left out of
            // the predicate.
            var leftEntry = propertyMapCache.TryGetEntry(propertyName, out var c) ? c : null;

            if (leftEntry == null)
                return null;

            var predicate = new PredicateExpression(expressionTransform(leftEntry.EntityField, right));
            // It is registered as a leaf entry so that its property path counts in
            // mappedProperties.
            entries.Add(predicate, new PredicateNamePair {PropertyPath = propertyName, Predicate = predicate});

            return predicate;
        }

        static IPredicate BuildFilterPredicate(SingleValueNode node, IPropertyMapCache propertyMapCache, IDictionary<IPredicate, PredicateNamePair> entries, ref bool filterIsFullyMapped)
        {
            if (node is BinaryOperatorNode)
            {
                var n = (node as BinaryOperatorNode);

                // For And, dropping an unmapped side keeps the other side's predicate; this only
                // widens the matched set, and the cleared flag marks the result as not exact.
                if (n.OperatorKind == Microsoft.Data.OData.Query.BinaryOperatorKind.And)
                {
                    var left = BuildFilterPredicate(GetSourceOfAConvertNode(n.Left), propertyMapCache, entries, ref filterIsFullyMapped);
                    var right = BuildFilterPredicate(GetSourceOfAConvertNode(n.Right), propertyMapCache, entries, ref filterIsFullyMapped);

                    if (left != null && right != null)
                    {
                        var predicate = new PredicateExpression(left, PredicateExpressionOperator.And, right);
                        var leftPredicateNamePair = entries[left];
                        var rightPredicateNamePair = entries[right];

                        // The composite entry links both operand entries and stores a null
                        // Predicate; only leaf entries carry a PropertyPath.
                        entries.Add(predicate, new PredicateNamePair { LeftOperand = leftPredicateNamePair, RightOperand = rightPredicateNamePair, Predicate = null });

                        return predicate;
                    }
                    filterIsFullyMapped = false;
                    return left ?? right;
                }

                if (n.OperatorKind == Microsoft.Data.OData.Query.BinaryOperatorKind.Or)
                {
                    var left = BuildFilterPredicate(GetSourceOfAConvertNode(n.Left), propertyMapCache, entries, ref filterIsFullyMapped);
                    var right = BuildFilterPredicate(GetSourceOfAConvertNode(n.Right), propertyMapCache, entries, ref filterIsFullyMapped);

                    if (left != null && right != null)
                    {
                        var predicate = new PredicateExpression(left, PredicateExpressionOperator.Or, right);
                        var leftPredicateNamePair = entries[left];
                        var rightPredicateNamePair = entries[right];

                        // Unlike the And entry, the Or entry stores its own predicate, so
                        // RemovePredicateAndDependanciesFromEntries can follow it as an operand.
                        entries.Add(predicate, new PredicateNamePair { LeftOperand = leftPredicateNamePair, RightOperand = rightPredicateNamePair, Predicate = predicate });

                        return predicate;
                    }
                    // if one part of a filter cannot be evaluated it is not reliable to try to apply part of the 'or' expression in the query.
                    // if we don't set the filterIsFullyMapped to false we will return some records that do not match the filter.
                    // we remove the whole entry from the predecessors because it may not be applied correctly.
                    filterIsFullyMapped = false;
                    // Removing both sides' entries keeps their properties out of mappedProperties;
                    // for "Name eq 'A' or Foo eq 1" with Foo unmapped, the Name entry is removed
                    // and null is returned.
                    RemovePredicateAndDependanciesFromEntries(left, entries);
                    RemovePredicateAndDependanciesFromEntries(right, entries);

                    return null;
                }

                // Any other binary operator is handled as a comparison between a property and a
                // constant.
                return BuildComparisonPredicate(n, propertyMapCache, entries);
            }

            if (node is SingleValueFunctionCallNode)
            {
                var predicate = BuildFunctionPredicate((node as SingleValueFunctionCallNode), propertyMapCache, entries);
                return predicate;
            }

            // Other node kinds, such as a lone property or a unary not, cannot be translated, so
            // the filter is marked as not fully mapped.
            filterIsFullyMapped = false;

            return null;
        }

        private static SingleValueNode GetSourceOfAConvertNode(SingleValueNode node)
        {
            if (node is ConvertNode)
                return (node as ConvertNode).Source;

            return node;
        }

        /// <summary>
        /// Descends through operand entries whose Predicate is set and removes each one, then
        /// removes the given predicate's own entry; a null predicate does nothing. A non-null
        /// predicate must be a key in entries, or the indexer throws KeyNotFoundException.
        /// </summary>
        private static void RemovePredicateAndDependanciesFromEntries(IPredicate predicate, IDictionary<IPredicate, PredicateNamePair> entries)
        {
            if (predicate == null)
                return;

            var predicateNamePair = entries[predicate];
            RemovePredicateAndDependanciesFromEntries(predicateNamePair.LeftOperand.Maybe(a => a.Predicate, null), entries);
            RemovePredicateAndDependanciesFromEntries(predicateNamePair.RightOperand.Maybe(a => a.Predicate, null), entries);

            entries.Remove(predicate);
        }

        static IPredicate BuildComparisonPredicate(BinaryOperatorNode node, IPropertyMapCache propertyMapCache, IDictionary<IPredicate, PredicateNamePair> entries)
        {
            var leftOperandName = string.Empty;

            // The property may appear directly or inside a Convert node; with the property on the
            // right, as in 1 eq Foo, leftEntry stays null and no predicate is built.
            var leftNode = node.Left as SingleValuePropertyAccessNode
                ?? (node.Left as ConvertNode).Maybe(n => n.Source as SingleValuePropertyAccessNode, null);

            PropertyMapEntry leftEntry = 
                leftNode.Maybe(n =>
                    {
                        // leftOperandName is set here so the entry and the error message can use
                        // it even when the map lookup fails.
                        leftOperandName = BuildPropertyName(n);
                        return propertyMapCache.TryGetEntry(leftOperandName, out var c) ? c : null;
                    }, null);

            var rightNode = node.Right as ConstantNode
                ?? (node.Right as ConvertNode).Maybe(n => n.Source as ConstantNode, null);

            var right =
                rightNode
                .Maybe(n => n.Value, null);

            // A null right value, from a literal null or a non-constant operand, is accepted below
            // only for entries that allow nulls.
            var predicate = BuildComparisonPredicate(leftOperandName, leftEntry, node.OperatorKind, right);

            if (predicate != null)
            {
                entries.Add(predicate, new PredicateNamePair { PropertyPath = leftOperandName, Predicate = predicate });
            }

            return predicate;
        }

        /// <summary>
        /// Nested access is joined with slashes from the outermost source inward, so Customer/Name
        /// yields "Customer/Name".
        /// </summary>
        internal static string BuildPropertyName(SingleValuePropertyAccessNode node)
        {
            if (node.Source is SingleValuePropertyAccessNode)
            {
                return string.Format ("{0}/{1}", BuildPropertyName (node.Source as SingleValuePropertyAccessNode), node.Property.Name);
            }

            return node.Property.Name;
        }

        static IPredicate BuildComparisonPredicate(string propertyName, PropertyMapEntry left, Microsoft.Data.OData.Query.BinaryOperatorKind operation, 
            object right)
        {
            if (left == null || 
                (right == null && !left.AllowNulls))
                return null;

            object stronglyTypedRightOperand;
            try
            {
                // The entry converts the raw OData value to the field's type; any failure becomes
                // a ValidationException with error code 18000, e.g. "Invalid value (abc) for
                // property Amount."
                stronglyTypedRightOperand = left.Convert(right);
            }
            catch (Exception)
            {
                throw new ValidationException(new[]
                {
                        new ValidationResult(new Error
                        {
                            ErrorCode = 18000,
                            Message = string.Format ("Invalid value ({0}) for property {1}.", right, propertyName)
                        })
                });
            }

            // The cast to EntityField2 makes each operator resolve to the field's
            // predicate-building overload; operators without a case here, such as arithmetic ones,
            // return null.
            switch (operation)
            {
                case Microsoft.Data.OData.Query.BinaryOperatorKind.Equal:
                    return new PredicateExpression((((EntityField2) left.EntityField) == stronglyTypedRightOperand));
                case Microsoft.Data.OData.Query.BinaryOperatorKind.GreaterThan:
                    return new PredicateExpression((((EntityField2) left.EntityField) > stronglyTypedRightOperand));
                case Microsoft.Data.OData.Query.BinaryOperatorKind.GreaterThanOrEqual:
                    return new PredicateExpression((((EntityField2) left.EntityField) >= stronglyTypedRightOperand));
                case Microsoft.Data.OData.Query.BinaryOperatorKind.LessThanOrEqual:
                    return new PredicateExpression(((EntityField2) left.EntityField) <= stronglyTypedRightOperand);
                case Microsoft.Data.OData.Query.BinaryOperatorKind.LessThan:
                    return new PredicateExpression((((EntityField2) left.EntityField) < stronglyTypedRightOperand));
                case Microsoft.Data.OData.Query.BinaryOperatorKind.NotEqual:
                    return new PredicateExpression((((EntityField2) left.EntityField) != stronglyTypedRightOperand));
            }

            return null;
        }

        /// <summary>
        /// Each dictionary entry is either a leaf with Predicate and PropertyPath, or a composite
        /// with LeftOperand and RightOperand, whose Predicate is set for Or and null for And.
        /// </summary>
        class PredicateNamePair
        {
            public IPredicate Predicate { get; set; }
            public string PropertyPath { get; set; }
            public PredicateNamePair LeftOperand { get; set; }
            public PredicateNamePair RightOperand { get; set; }
        }
    }
}
