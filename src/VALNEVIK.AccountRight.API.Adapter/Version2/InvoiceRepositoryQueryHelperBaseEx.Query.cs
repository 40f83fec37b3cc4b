/*
 * Builds the queries that invoice reads run. Each method passes this class's OData join callback
 * and the filter predicate to an InvoiceQueries builder, with an invoice ids predicate as well for
 * lines, last payment dates and schedules, and wraps the result with the OData where filter.
 * GetCustomerFormInfo turns an invoice GUID into the record id and template name that a form is
 * printed from.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class InvoiceRepositoryQueryHelperBaseEx<TInvoice, TInvoiceLine>
    {
        /// <summary>
        /// Guid.Parse throws FormatException on a key that is not a GUID, before any query runs.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & FilterSaleInvoice);
        }

        /// <summary>
        /// The invoices that pass the single-entity predicate and the OData filter.
        /// </summary>
        private DynamicQuery<InvoiceQueryDto> InvoiceQuery(IPredicate filterPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.Invoices<InvoiceQueryDto>(AppendODataRelatedJoins, filterPredicate));
        }

        /// <summary>
        /// The lines of those invoices (of the page read when invoiceIdsPredicate is given).
        /// </summary>
        private DynamicQuery<InvoiceLineQueryDto> InvoiceLineQuery(IPredicate filterPredicate, IPredicate invoiceIdsPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.Lines(AppendODataRelatedJoins, filterPredicate, invoiceIdsPredicate));
        }

        /// <summary>
        /// The invoice ids predicate is ANDed after the filter predicate, so only those invoices'
        /// payments are grouped.
        /// </summary>
        private DynamicQuery<KeyValuePair<int, DateTime>> InvoiceLastPaymentDateQuery(IPredicate filterPredicate, IPredicate invoiceIdsPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.LastPaymentDates(AppendODataRelatedJoins, filterPredicate, invoiceIdsPredicate));
        }

        /// <summary>
        /// Takes no invoice ids predicate, unlike the line, payment date and schedule queries, and
        /// is protected rather than private.
        /// </summary>
        protected DynamicQuery<InventoryTransactionDto> InventoryTransactionQuery(IPredicate filterPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.InventoryTransactions(AppendODataRelatedJoins, filterPredicate));
        }

        private DynamicQuery<InvoicePaymentScheduleQueryDto> InvoicePaymentScheduleQuery(IPredicate filterPredicate, IPredicate invoiceIdsPredicate)
        {
            return AppendODataRelatedWhereFilter(InvoiceQueries.PaymentSchedules(AppendODataRelatedJoins, filterPredicate, invoiceIdsPredicate));
        }
    }

    internal abstract partial class InvoiceWithLinesRepositoryQueryHelperEx<TInvoice, TLine>
    {
        /// <summary>
        /// The invoice's record, which its form document is printed from.
        /// </summary>
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            // The cast throws InvalidCastException when context is another IApiCompanyFile
            // implementation. The GUID is turned back into its string form for the primary-key
            // lookup.
            var recordId = GetPrimaryKeyValue((ApiCompanyFile)context, id.ToString());

            // When no record is found the result is null rather than an info object; templateName
            // is passed through unchecked.
            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }
    }
}
