/*
 * Reads professional invoices by narrowing the base query results to the professional layout and
 * then giving each line its account link and date. GetAdditionalLinks fills the job links for the
 * distinct job ids on the lines and loads the whole account link map into AccountLinks. BuildLine
 * reads that map, so it must run after GetAdditionalLinks for the same query.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class InvoiceProfessionalRepositoryQueryHelperEx : InvoiceWithLinesRepositoryQueryHelperEx<InvoiceProfessional, InvoiceProfessionalLine>
    {
        public InvoiceProfessionalRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        { }

        protected override InvoiceLayoutType? InvoiceType { get { return InvoiceLayoutType.Professional; } }

        private Dictionary<int, AccountLink> AccountLinks { get; set; }

        protected override IEnumerable<InvoiceProfessional> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // A null InvoiceType compares as the enum's default value.
            return
                base.GetEntities(apiCompanyFile, filterPredicate)
                    .Where(i => i.InvoiceType.GetValueOrDefault() == InvoiceLayoutType.Professional);
        }

        protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<InvoiceLineQueryDto>> lines)
        {
            // Job ids are deduplicated across every invoice in the batch, so each job link is
            // fetched once.
            var jobsToGet = lines
                .SelectMany(line => line.Value.Where(x => x.JobId != null))
                .Select(line => line.JobId.GetValueOrDefault())
                .Distinct()
                .ToArray();

            JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobsToGet);
            // No ids are passed, so every account link is loaded regardless of which accounts the
            // lines use.
            AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
        }

        protected override InvoiceProfessionalLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            var line = base.BuildLine(eventLine, isTaxInclusive);
            // A null AccountId looks up key 0, and an id missing from the map throws
            // KeyNotFoundException.
            line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            line.Date = eventLine.Date;

            return line;
        }
    }
}
