/*
 * Looks up business events by record id and pairs each one with any business event whose
 * SaleEventId points back at it, returning the UID and description of both sides for printing. One
 * query joins the BusinessEvent table to itself under an alias. The rows are turned into a list
 * inside the adapter's using block, so the caller gets results that no longer need the connection.
 * Null or empty input returns at once without opening an adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class CustomerPaymentHelper
    {
        /// <summary>
        /// Marks the second copy of BusinessEvent in the self-join. Every field read from the
        /// settlement side must carry this alias, or it would resolve to the invoice row instead.
        /// </summary>
        private const string AliasCreditSettlement = "alias_creditSettlement";

        /// <summary>
        /// The given sale events with the credit settlement that takes its credit from each of them (its SaleEventId), if any.
        /// </summary>
        public IEnumerable<InvoicesAndCreditSettlementsDto> GetInvoicesToPrintWithCreditSettlements(ApiCompanyFile companyFile, int[] eventIds)
        {
            if (eventIds == null || eventIds.Length == 0)
            {
                return Enumerable.Empty<InvoicesAndCreditSettlementsDto>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var factory = new QueryFactory();
                // The left join keeps invoices that have no settlement, and their
                // CreditSettlementUID comes back null. An invoice that two events reference yields
                // two rows. For example, ids {5, 5} are reduced to {5} by Distinct, and if two
                // events have SaleEventId 5 the result holds invoice 5 twice.
                var query = factory.Create()
                    .From(factory.BusinessEvent
                        .LeftJoin(factory.BusinessEvent.As(AliasCreditSettlement))
                        .On(BusinessEventFields.SaleEventId.SetObjectAlias(AliasCreditSettlement) == BusinessEventFields.RecordId))
                    .Select(() => new InvoicesAndCreditSettlementsDto
                    {
                        InvoiceUID = BusinessEventFields.Uid.ToValue<Guid>(),
                        InvoiceNumber = BusinessEventFields.Description.ToValue<string>(),
                        CreditSettlementUID = BusinessEventFields.Uid.SetObjectAlias(AliasCreditSettlement).ToValue<Guid?>(),
                        CreditSettlementNumber = BusinessEventFields.Description.SetObjectAlias(AliasCreditSettlement).ToValue<string>()
                    })
                    .Where(BusinessEventFields.RecordId.In(eventIds.Distinct().ToArray()));

                // ToList runs the query while the adapter is still open; a lazy sequence returned
                // here would be read after disposal.
                return adapter.FetchQuery(query).ToList();
            }
        }
    }
}
