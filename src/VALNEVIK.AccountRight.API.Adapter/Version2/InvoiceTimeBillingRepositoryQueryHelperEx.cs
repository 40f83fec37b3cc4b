/*
 * Specialises the invoice-with-lines query helper for time-billing invoices. It fixes the invoice
 * type to TimeBilling and drops any invoice that contains a Service line. GetAdditionalLinks
 * gathers job, item and activity ids across all lines and fetches their links in one batch per
 * kind. BuildLine then adds hours or units, links, date and rate to the line built by the base.
 * BuildLine indexes the link dictionaries, so GetAdditionalLinks must have filled them first.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class InvoiceTimeBillingRepositoryQueryHelperEx : InvoiceWithLinesRepositoryQueryHelperEx<InvoiceTimeBilling, InvoiceTimeBillingLine>
    {
        public InvoiceTimeBillingRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override InvoiceLayoutType? InvoiceType
        {
            get { return InvoiceLayoutType.TimeBilling; }
        }

        protected override IEnumerable<InvoiceTimeBilling> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // Filters after the base query. An invoice with no lines is kept, because All over an
            // empty list is true.
            return base.GetEntities(apiCompanyFile, filterPredicate).Where(i => i.Lines.All(l => l.Type != InvoiceLineType.Service));
        }

        private Dictionary<int, ItemLink> ItemLinks { get; set; }

        private Dictionary<int, ActivityLink> ActivityLinks { get; set; }

        protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<InvoiceLineQueryDto>> lines)
        {
            // Distinct ids across every invoice's lines, so each job, item or activity is looked
            // up once. JobLinks is inherited from the base class.
            int[] jobIds = lines.SelectMany(line => line.Value.Where(x => x.JobId.HasValue), (line, l) => l.JobId.GetValueOrDefault()).Distinct().ToArray();
            int[] itemIds = lines.SelectMany(line => line.Value.Where(x => x.ItemId.HasValue), (line, l) => l.ItemId.GetValueOrDefault()).Distinct().ToArray();
            int[] activityIds = lines.SelectMany(line => line.Value.Where(x => x.ActivityId.HasValue), (line, l) => l.ActivityId.GetValueOrDefault()).Distinct().ToArray();
            JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobIds);
            ItemLinks = AdapterLinkHelpers.GetItemLinks(adapter, itemIds);
            ActivityLinks = AdapterLinkHelpers.GetActivityLinks(adapter, activityIds);
        }

        protected override InvoiceTimeBillingLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            InvoiceTimeBillingLine convert = base.BuildLine(eventLine, isTaxInclusive);

            // A missing id in ActivityLinks throws KeyNotFoundException. A line with both an
            // activity and an item gets ShipQuantity in Hours and in Units.
            if (eventLine.ActivityId.HasValue)
            {
                convert.Hours = eventLine.ShipQuantity;
                convert.Activity = ActivityLinks[eventLine.ActivityId.GetValueOrDefault()];
            }

            if (eventLine.ItemId.HasValue)
            {
                convert.Units = eventLine.ShipQuantity;
                convert.Item = ItemLinks[eventLine.ItemId.GetValueOrDefault()];
            }

            convert.Date = eventLine.Date;
            // For example, with UnitAmount 100 and UnitAmountInclusive 110, a tax-inclusive
            // invoice gets Rate 110 and an exclusive one gets 100.
            convert.Rate = isTaxInclusive ? eventLine.UnitAmountInclusive.GetValueOrDefault() : eventLine.UnitAmount.GetValueOrDefault();

            return convert;
        }
    }
}
