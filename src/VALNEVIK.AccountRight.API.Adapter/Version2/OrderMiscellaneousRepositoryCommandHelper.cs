/*
 * Maps an API miscellaneous order onto a sale order aggregate. The entry mapping forces the
 * miscellaneous type, drops freight and builds a DependentData for the current order before
 * handing over to the base. Transaction details and lines are mapped later, and the line mapping
 * reads that DependentData. Lines of miscellaneous type get a dedicated line from the service, and
 * validation adds per-line results to the base ones.
 */
using Autofac;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.CloudContext;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class OrderMiscellaneousRepositoryCommandHelper : OrderRepositoryNonMultiCurrencyCommandHelperBase<OrderMiscellaneous, OrderMiscellaneousLine>
    {
        /// <summary>
        /// Error text for an order of this layout that carries a foreign currency.
        /// </summary>
        protected override string ForeignCurrencyNotSupportedErrorMessage => "A foreign currency is not supported for an order with a miscellaneous layout.";

        public OrderMiscellaneousRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) 
            : base(requestLogWriter, commandContext) { }

        /// <summary>
        /// Holds lazy UID-to-key maps for the jobs and accounts on the order's lines. Each map is
        /// fetched at most once, on first use.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, OrderMiscellaneous order)
            {
                // Only lines that carry a job contribute UIDs, so orders without jobs never query
                // for them.
                GetJobs =
                    new Lazy<IDictionary<Guid, ILookup>>(() =>
                        commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile,
                            order.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));

                GetAccounts =
                    new Lazy<IDictionary<Guid, ILookup>>(() =>
                        commandContext.SurrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile,
                            order.Lines.Maybe(a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray())));
            }

            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }

            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
        }

        /// <summary>
        /// Replaced on every MapApiEntityToHuxleyAggregate call, so the lookups always reflect the
        /// order being mapped.
        /// </summary>
        private DependentData Data { get; set; }

        public override ISaleOrder MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile, OrderMiscellaneous apiEntity, ISaleOrder huxleyAggregate, params object[] args)
        {
            // Force the order type to miscellaneous.
            apiEntity.OrderType = OrderLayoutType.Miscellaneous;

            // Form doesn't support freight fields on misc orders.. so clear these.
            apiEntity.FreightTaxCode = null;
            apiEntity.Freight = null;

            // Must be set before the base mapping, because MapSaleOrderLine reads Data while lines
            // are mapped.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);

            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(
            bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, OrderMiscellaneous apiEntity,
            ISaleOrder huxleyAggregate, params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(
                isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, args);

            // Force the order type to miscellaneous at database level.
            huxleyAggregate.Properties["Layout"] = new PropertyObject(LayoutType.Miscellaneous.GetHashCode());
            // Delivery status, comment and promised date are set after the base call, so these
            // values are the ones that remain.
            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
        }

        protected override void MapSaleOrderLine(
            bool isForeignBusinessEvent,
            ApiCompanyFile companyFile,
            OrderMiscellaneousLine apiLine,
            ISaleOrderLineBase huxleyLine,
            OrderMiscellaneous entity)
        {
            // Lines that are not miscellaneous lines skip these fields and receive only the base
            // mapping.
            var financialLine = huxleyLine as ISaleOrderMiscellaneousLine;
            if (financialLine != null)
            {
                financialLine.Description = apiLine.Description;
                // Converts the API row version back to the byte counter, the reverse of
                // ChangeCtr.ToLong on the read side.
                financialLine.ChangeCtr = apiLine.RowVersion.ToBytes();
                financialLine.Amount.Value = apiLine.Total;
                // Every miscellaneous line needs an account whose UID is present in the lookup; a
                // missing one makes the dictionary indexer throw.
                financialLine.AccountId = Data.GetAccounts.Value[apiLine.Account.UID].Id;
                // The job is optional: no job gives a null JobId, and a present job must resolve
                // through the job lookup.
                financialLine.JobId = apiLine.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);
            }

            base.MapSaleOrderLine(isForeignBusinessEvent, companyFile, apiLine, huxleyLine, entity);
        }

        protected override ISaleOrderLineBase GetNewLine(ISaleOrderService huxleyAggregateService, OrderMiscellaneousLine line)
        {
            // Only Miscellaneous-type lines get a line from GetNewMiscellaneousLine; every other
            // type uses the base choice.
            if (line.Type == OrderLineType.Miscellaneous)
            {
                return huxleyAggregateService.GetNewMiscellaneousLine();
            }

            return base.GetNewLine(huxleyAggregateService, line);
        }

        protected override IEnumerable<ValidationResult> Validate(
            bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, OrderMiscellaneous apiEntity, ISaleOrder huxleyAggregate)
        {
            // Each line is validated with a property path built from its index. A null Lines
            // collection contributes no results because of the empty fallback.
            return base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, i) => line.ValidateLine(ValidationContext.ParentObject, GetLinePropertyPath(i)))) ?? Enumerable.Empty<ValidationResult>());
        }
    }
}
