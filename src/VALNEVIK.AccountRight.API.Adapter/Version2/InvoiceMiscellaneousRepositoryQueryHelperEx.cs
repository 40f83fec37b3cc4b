/*
 * Reads miscellaneous invoices through the shared invoice-with-lines query helper. Invoices of
 * other layout types are filtered out, and the online payment option is forced off.
 * GetAdditionalLinks must run before BuildLine, because it fills the AccountLinks table that
 * BuildLine reads to attach each line's account.
 */
using System.Collections.Generic;
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class InvoiceMiscellaneousRepositoryQueryHelperEx : InvoiceWithLinesRepositoryQueryHelperEx<InvoiceMiscellaneous, InvoiceMiscellaneousLine>
    {
        public InvoiceMiscellaneousRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override InvoiceLayoutType? InvoiceType { get { return InvoiceLayoutType.MiscellaneousInvoice; } }

        /// <summary>
        /// Keyed by account id. It stays null until GetAdditionalLinks runs.
        /// </summary>
        private Dictionary<int, AccountLink> AccountLinks { get; set; }

        protected override IEnumerable<InvoiceMiscellaneous>  GetEntities(Common.ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // Select is deferred, so OnlinePaymentMethod is set only as each filtered invoice is
            // enumerated. An invoice with no layout type is compared as the enum's default value.
            return base.GetEntities(apiCompanyFile, filterPredicate).Where(i => i.InvoiceType.GetValueOrDefault() == InvoiceLayoutType.MiscellaneousInvoice).Select(i =>
            {
                i.OnlinePaymentMethod = OnlinePaymentOption.DoNotUse;
                return i;
            });
        }

        protected override void GetAdditionalLinks(Common.ApiAdapter adapter, Dictionary<int, List<InvoiceLineQueryDto>> lines)
        {
            // Collects the distinct job ids across every invoice's lines, so each job link is
            // fetched once.
            var jobs = lines.SelectMany(line => line.Value.Where(x => x.JobId.HasValue),
                    (line, l) => l.JobId.GetValueOrDefault()).Distinct().ToArray();
            JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobs);
            // Account links are loaded without filtering by the ids the lines use.
            AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
        }

        protected override InvoiceMiscellaneousLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            var result = base.BuildLine(eventLine, isTaxInclusive);
            // A line with no AccountId is looked up under key 0. An id missing from the table
            // makes the indexer throw.
            result.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            return result;
        }
    }
}
