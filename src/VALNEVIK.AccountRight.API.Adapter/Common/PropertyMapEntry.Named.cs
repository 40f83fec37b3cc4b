using System;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class PropertyMapEntry
    {
        /// <summary>
        /// A field, with the function that appends the join needed to reach it (none when the query already joins it), as
        /// callers name them.
        /// </summary>
        public PropertyMapEntry(EntityField2 field, Func<QueryFactory, IJoinOperand, IJoinOperand> appendJoinClauses = null)
            : this(field, null, appendJoinClauses)
        {
        }
    }
}
