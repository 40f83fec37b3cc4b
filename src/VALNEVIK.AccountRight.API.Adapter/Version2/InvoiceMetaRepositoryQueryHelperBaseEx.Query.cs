/*
 * Builds the QuerySpec queries that invoice metadata reads run. Each private method passes this
 * class's OData join callback and the caller's filter predicate to an InvoiceQueries builder, then
 * wraps the result with the OData where filter. Every query is therefore limited to sale invoices,
 * the caller's predicate and the OData filter together.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class InvoiceMetaRepositoryQueryHelperBaseEx<TInvoice, TInvoiceLine>
    {
        /// <summary>
        /// Guid.Parse throws FormatException for a key not in GUID form. The SaleInvoice condition
        /// keeps the GUID of another kind of business event from resolving to a key.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & InvoiceQueries.SaleInvoice);
        }

        private DynamicQuery<InvoiceMetaQueryDto> InvoiceQuery(IPredicate filterPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.Invoices<InvoiceMetaQueryDto>(AppendODataRelatedJoins, filterPredicate));
        }

        private DynamicQuery<InvoiceLineQueryDto> InvoiceLineQuery(IPredicate filterPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.Lines(AppendODataRelatedJoins, filterPredicate));
        }

        private DynamicQuery<KeyValuePair<int, DateTime>> InvoiceLastPaymentDateQuery(IPredicate filterPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.LastPaymentDates(AppendODataRelatedJoins, filterPredicate));
        }

        private DynamicQuery<InventoryTransactionDto> InventoryTransactionQuery(IPredicate filterPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.InventoryTransactions(AppendODataRelatedJoins, filterPredicate));
        }
    }
}
