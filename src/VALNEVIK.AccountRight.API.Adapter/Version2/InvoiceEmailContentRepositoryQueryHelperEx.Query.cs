/*
 * Gives the invoice email content helper a query pairing sale invoice UIDs with their
 * BusinessEvent record ids.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class InvoiceEmailContentRepositoryQueryHelperEx
    {
        /// <summary>
        /// The UID and record id of the invoices that pass the predicate.
        /// </summary>
        private static DynamicQuery<KeyValuePair<Guid, int>> GetInvoiceInfoQuery(IPredicate filterPredicate)
        {
            // The caller's predicate is ANDed with InvoiceQueries.SaleInvoice, so only sale
            // invoices can match.
            return new QueryFactory().Create()
                .Select(() => new KeyValuePair<Guid, int>(BusinessEventFields.Uid.ToValue<Guid>(), BusinessEventFields.RecordId.ToValue<int>()))
                .Where(InvoiceQueries.SaleInvoice)
                .AndWhere(filterPredicate);
        }
    }
}
