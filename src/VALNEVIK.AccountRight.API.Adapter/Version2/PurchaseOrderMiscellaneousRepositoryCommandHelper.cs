/*
 * Maps a miscellaneous-layout purchase order from the API contract onto a Huxley purchase order
 * aggregate for writes, and adds per-line validation to the base checks.
 * MapApiEntityToHuxleyAggregate forces the order type to Miscellaneous and builds a fresh
 * DependentData before delegating to the base mapping. The per-line override reads account and job
 * ids from that DependentData, so Data must be set before any line is mapped. The job and account
 * key maps are only queried when a line first needs them, in one call each for the whole order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.OrderQuote;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class PurchaseOrderMiscellaneousRepositoryCommandHelper : PurchaseOrderRepositoryNonMultiCurrencyCommandHelperBase<PurchaseOrderMiscellaneous, PurchaseOrderMiscellaneousLine>
    {
        /// <summary>
        /// Holds lazily built maps from API job and account UIDs to their lookups, collected from
        /// every line of one order that has that link set.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile,
                                 PurchaseOrderMiscellaneous order)
            {
                // The Lazy defers the surrogate-key query until Value is first read, so an order
                // whose lines never reach a job lookup never runs it.
                GetJobs =
                    new Lazy<IDictionary<Guid, ILookup>>(
                        () =>
                        commandContext.SurrogateKeyHelper.GetJobsKeysMap(
                            apiCompanyFile,
                            order.Lines.Maybe(
                                a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));

                GetAccounts =
                    new Lazy<IDictionary<Guid, ILookup>>(
                        () =>
                        commandContext.SurrogateKeyHelper.GetAccountsKeysMap(
                            apiCompanyFile,
                            order.Lines.Maybe(
                                a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray())));
            }

            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
        }

        protected override string ForeignCurrencyNotSupportedErrorMessage
        {
            get { return "A foreign currency is not supported for a purchase order with a miscellaneous layout."; }
        }

        public PurchaseOrderMiscellaneousRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext) 
        {
        }

        /// <summary>
        /// Per-instance state that each call to MapApiEntityToHuxleyAggregate overwrites, so one
        /// helper maps one order at a time.
        /// </summary>
        private DependentData Data { get; set; }

        public override VALNEVIK.Huxley.API.Entities.IPurchaseOrder MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile, PurchaseOrderMiscellaneous apiEntity,
            VALNEVIK.Huxley.API.Entities.IPurchaseOrder huxleyAggregate, params object[] args)
        {
            // Overwrites whatever OrderType the caller sent, so this helper always treats the
            // entity as a miscellaneous order.
            apiEntity.OrderType = OrderLayoutType.Miscellaneous;

            // Must come before the base call because line mapping reads Data.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(
            bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderMiscellaneous apiEntity,
            VALNEVIK.Huxley.API.Entities.IPurchaseOrder huxleyAggregate, params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity,
                                                                 huxleyAggregate, args);

            // Calling GetHashCode on the enum stores the layout as its integer value in the
            // aggregate's "Layout" property.
            huxleyAggregate.Properties["Layout"] =
                new VALNEVIK.Huxley.API.Core.PropertyObject(LayoutType.Miscellaneous.GetHashCode());
        }

        protected override void MapPurchaseOrderLine(
            bool isForeignBusinessEvent, ApiCompanyFile companyFile, PurchaseOrderMiscellaneousLine line,
            IPurchaseOrderLineBase huxLine, PurchaseOrderMiscellaneous entity)
        {
            // Only lines that implement the miscellaneous line interface get these fields; any
            // other line is passed straight to the base mapping.
            var l = huxLine as IPurchaseOrderMiscellaneousLine;

            if (l != null)
            {
                l.Description = line.Description;
                // Converts the API's numeric row version back to the change-counter bytes that the
                // query helper turns into a long with ToLong.
                l.ChangeCtr = line.RowVersion.ToBytes();
                l.Amount.Value = line.Total;
                // Expects every line to carry an Account whose UID appears in the accounts map;
                // the Job is optional and gives a nullable JobId.
                l.AccountId = Data.GetAccounts.Value[line.Account.UID].Id;
                l.JobId = line.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);
            }

            base.MapPurchaseOrderLine(isForeignBusinessEvent, companyFile, line, huxLine, entity);
        }

        protected override IPurchaseOrderLineBase GetNewLine(
            IPurchaseOrderService huxleyAggregateService, OrderLineType lineType)
        {
            // Only the Miscellaneous line type gets a miscellaneous line from the service; other
            // types such as subtotals use the base method.
            if (lineType == OrderLineType.Miscellaneous)
                return huxleyAggregateService.GetNewMiscellaneousLine();

            return base.GetNewLine(huxleyAggregateService, lineType);
        }

        protected override IEnumerable<ValidationResult> Validate(
            bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderMiscellaneous apiEntity,
            VALNEVIK.Huxley.API.Entities.IPurchaseOrder huxleyAggregate)
        {
            // Appends the result of ValidateLine for every line after the order-level results,
            // with an empty sequence as the Maybe fallback.
            return base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                       .Concat(apiEntity.Lines.Maybe(
                           t => t.SelectMany(ValidateLine)
                           , Enumerable.Empty<ValidationResult>()));
        }

    }
}
