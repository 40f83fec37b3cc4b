using System;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class PropertyMapEntry
    {
        /// <summary>
        /// A field reached through a join that is written as a function of the query factory giving the join.
        /// </summary>
        public PropertyMapEntry(IEntityField2 item1, Func<QueryFactory, Func<IJoinOperand, IJoinOperand>> join)
            : this(item1, null, (factory, operand) => join(factory)(operand))
        {
        }
    }
}
