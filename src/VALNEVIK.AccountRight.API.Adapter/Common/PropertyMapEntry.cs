/*
 * Describes how one OData property reaches SQL: the entity field, an optional join, a value
 * converter, and whether nulls and sorting are allowed. Every constructor ends in the
 * five-argument one.
 */
using System;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class PropertyMapEntry
    {
        // The LLBL Entity Field
        public IEntityField2 EntityField { get; set; }

        // A function that appends the join needed to reach this field.
        // A null value means no join is required.
        public Func<QueryFactory, IJoinOperand, IJoinOperand> Join { get; set; }
        /// <summary>
        /// Never null once constructed, because a missing converter becomes the identity function.
        /// </summary>
        public Func<object, object> Convert { get; private set; }

        public bool AllowNulls { get; }
        public bool AllowSorting { get; }

        private static Func<object, object> noopConverter = a => a;

        /// <summary>
        /// Only this constructor and the five-argument one can set the flags; the converter-only
        /// and join-only constructors leave AllowSorting false, so those properties are never
        /// sorted in SQL.
        /// </summary>
        public PropertyMapEntry(IEntityField2 item1, bool allowNulls = false, bool allowSorting = false)
            : this(item1, null, null, allowNulls, allowSorting)
        {
        }

        public PropertyMapEntry(IEntityField2 item1, Func<object, object> convert)
            : this(item1, convert, null)
        {
        }

        public PropertyMapEntry(IEntityField2 item1, Func<QueryFactory, IJoinOperand, IJoinOperand> item2)
            : this(item1, null, item2)
        {
        }

        public PropertyMapEntry(IEntityField2 item1, Func<object, object> convert, Func<QueryFactory, IJoinOperand, IJoinOperand> item2, bool allowNulls = false, bool allowSorting = false)
        {
            Convert = convert ?? noopConverter;
            EntityField = item1;
            Join = item2;
            AllowNulls = allowNulls;
            AllowSorting = allowSorting;
        }
    }
}
