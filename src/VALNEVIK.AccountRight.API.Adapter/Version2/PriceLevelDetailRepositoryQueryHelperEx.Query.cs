/*
 * Reads the price levels as one ordered list and turns away lookups by single entity or by UID.
 * Price levels have no UID, so the single-entity predicate is null and a primary-key query throws.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PriceLevelDetailRepositoryQueryHelperEx
    {
        private static DynamicQuery<PriceLevelDetailDto> PriceLevelDetailsQuery()
        {
            // With no From call, the source comes from the PriceLevel fields projected. Ordering
            // by LevelIndex ascending returns the levels from lowest index to highest.
            return new QueryFactory().Create()
                .Select(() => new PriceLevelDetailDto
                {
                    LevelIndex = PriceLevelFields.LevelIndex.ToValue<int>(),
                    Name = PriceLevelFields.Name.ToValue<string>(),
                    ChangeCtr = PriceLevelFields.ChangeCtr.ToValue<byte[]>()
                })
                .OrderBy(PriceLevelFields.LevelIndex.Ascending());
        }

        /// <summary>
        /// Price levels have no UID: they are read all together (as the profit and loss distribution is).
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // A null predicate adds no per-entity condition.
            return null;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Every surrogate key fails here, whatever its value.
            throw new NotSupportedException("Price levels have no UID to look up.");
        }
    }
}
