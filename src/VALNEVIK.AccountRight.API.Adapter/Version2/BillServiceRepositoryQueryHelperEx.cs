/*
 * Builds service-layout bills with their lines. It filters the base result to drop bills that
 * contain header lines or use the miscellaneous layout. Before lines are built, it loads the job
 * and account links for every line id in one batch. It then extends each base-built line with
 * unit, price, discount and account data. BuildLine reads AccountLinks, which GetAdditionalLinks
 * fills, so the links must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using BillLineType = VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceLineType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Query helper used only by the BillService entity.
    /// </summary>
    internal class BillServiceRepositoryQueryHelperEx : BillWithLinesRepositoryQueryHelperEx<BillService, BillServiceLine>
    {
        public BillServiceRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override BillLayoutType? BillType => BillLayoutType.Service;

        private Dictionary<int, AccountLink> AccountLinks { get; set; }

        protected override IEnumerable<BillService> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // Because && binds tighter than ||, a bill with null Lines is kept whatever its
            // BillType. Any other bill is kept only if none of its lines is a header and its
            // layout is not miscellaneous.
            return base.GetEntities(apiCompanyFile, filterPredicate)
                .Where(i =>
                    i.Lines == null || i.Lines.All(l => l.Type != BillLineType.Header) &&
                    i.BillType != BillLayoutType.Miscellaneous);
        }

        protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<BillLineQueryDto>> lines)
        {
            // Ids are made distinct across all bills, so each is fetched once: JobIds 5, null, 5,
            // 7 give [5, 7].
            var jobIds = lines.SelectMany(line => line.Value.Where(x => x.JobId.HasValue))
                .Select(l => l.JobId.GetValueOrDefault()).Distinct().ToArray();
            JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobIds);

            var accountIds = lines.SelectMany(line => line.Value.Where(x => x.AccountId.HasValue))
                .Select(l => l.AccountId.GetValueOrDefault()).Distinct().ToArray();
            AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter, accountIds);
        }

        protected override BillServiceLine BuildLine(BillLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            var line = base.BuildLine(eventLine, isTaxInclusive, isForeign);

            line.UnitCount = eventLine.UnitCount;
            line.UnitOfMeasure = eventLine.UnitOfMeasure;
            line.UnitPrice = isTaxInclusive ? eventLine.UnitAmountInclusive : eventLine.UnitAmount;
            // The foreign price is null for local bills. For foreign bills it follows the same
            // inclusive or exclusive choice as UnitPrice.
            line.UnitPriceForeign = isForeign ? isTaxInclusive ? eventLine.UnitAmountInclusiveForeign : eventLine.UnitAmountForeign : null;
            line.DiscountPercent = eventLine.DiscountPercent;

            line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            return line;
        }
    }
}
