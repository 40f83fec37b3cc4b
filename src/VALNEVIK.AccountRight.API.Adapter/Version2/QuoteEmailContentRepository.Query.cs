/*
 * Builds, without running it, a query of the UID and record id of each sale quote that matches a
 * caller's predicate.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteEmailContentRepositoryQueryHelperEx
    {
        /// <summary>
        /// The UID and record id of the quotes that pass the predicate.
        /// </summary>
        private static DynamicQuery<KeyValuePair<Guid, int>> GetQuoteQueryInfo(IPredicate filterPredicate)
        {
            // Each row becomes a pair keyed by the quote's Guid, with its int record id as the
            // value.
            return new QueryFactory().Create()
                .Select(() => new KeyValuePair<Guid, int>(SaleQuoteFields.Uid.ToValue<Guid>(), SaleQuoteFields.RecordId.ToValue<int>()))
                .Where(filterPredicate);
        }
    }
}
