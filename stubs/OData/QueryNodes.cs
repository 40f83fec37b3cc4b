// Stand-in for ODataLib v3's semantic tree of a $filter and an $orderby (Microsoft.Data.OData.Query and .SemanticAst), built from Microsoft.OData.Core 7's parse.
using System.Collections.Generic;
using System.Reflection;
using Microsoft.OData.Edm;

namespace Microsoft.Data.OData.Query
{
    public enum BinaryOperatorKind
    {
        Or,
        And,
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Add,
        Subtract,
        Multiply,
        Divide,
        Modulo
    }

    public enum UnaryOperatorKind
    {
        Negate,
        Not
    }

    public enum OrderByDirection
    {
        Ascending,
        Descending
    }
}

namespace Microsoft.Data.OData.Query.SemanticAst
{
    /// <summary>
    /// Empty in this stub. ODataLib v3's QueryNode declares an abstract Kind, and its
    /// SingleValueNode declares a TypeReference, so code that reads either fails to compile against
    /// these nodes.
    /// </summary>
    public abstract class QueryNode
    {
    }

    public abstract class SingleValueNode : QueryNode
    {
    }

    public sealed class FilterClause
    {
        internal FilterClause(SingleValueNode expression)
        {
            Expression = expression;
        }

        public SingleValueNode Expression { get; }
    }

    /// <summary>
    /// Holds only the sort key. ODataLib v3's OrderByClause also carries a Direction and a ThenBy
    /// chain, and this stub has neither.
    /// </summary>
    public sealed class OrderByClause
    {
        internal OrderByClause(SingleValueNode expression)
        {
            Expression = expression;
        }

        public SingleValueNode Expression { get; }
    }

    // The element the query runs over ($it).
    public sealed class EntityRangeVariableReferenceNode : SingleValueNode
    {
    }

    public sealed class SingleValuePropertyAccessNode : SingleValueNode
    {
        internal SingleValuePropertyAccessNode(SingleValueNode source, IEdmProperty property, PropertyInfo clrProperty)
        {
            Source = source;
            Property = property;
            ClrProperty = clrProperty;
        }

        public SingleValueNode Source { get; }

        public IEdmProperty Property { get; }

        internal PropertyInfo ClrProperty { get; }
    }

    public sealed class ConstantNode : SingleValueNode
    {
        internal ConstantNode(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public sealed class ConvertNode : SingleValueNode
    {
        internal ConvertNode(SingleValueNode source, IEdmTypeReference typeReference)
        {
            Source = source;
            TypeReference = typeReference;
        }

        public SingleValueNode Source { get; }

        internal IEdmTypeReference TypeReference { get; }
    }

    public sealed class BinaryOperatorNode : SingleValueNode
    {
        internal BinaryOperatorNode(BinaryOperatorKind operatorKind, SingleValueNode left, SingleValueNode right)
        {
            OperatorKind = operatorKind;
            Left = left;
            Right = right;
        }

        public BinaryOperatorKind OperatorKind { get; }

        public SingleValueNode Left { get; }

        public SingleValueNode Right { get; }
    }

    public sealed class UnaryOperatorNode : SingleValueNode
    {
        internal UnaryOperatorNode(UnaryOperatorKind operatorKind, SingleValueNode operand)
        {
            OperatorKind = operatorKind;
            Operand = operand;
        }

        public UnaryOperatorKind OperatorKind { get; }

        public SingleValueNode Operand { get; }
    }

    public sealed class SingleValueFunctionCallNode : SingleValueNode
    {
        internal SingleValueFunctionCallNode(string name, IList<QueryNode> arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        public string Name { get; }

        public IEnumerable<QueryNode> Arguments { get; }
    }
}
