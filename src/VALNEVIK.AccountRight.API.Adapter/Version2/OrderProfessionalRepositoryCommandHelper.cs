/*
 * Maps a professional-layout sale order from the API contract onto a Huxley sale-order aggregate,
 * on top of a base helper that refuses foreign currencies. MapApiEntityToHuxleyAggregate forces
 * the layout, clears freight and builds a DependentData for the entity before handing off to the
 * base mapping. MapSaleOrderLine reads that Data when it resolves line accounts and jobs. It
 * therefore needs MapApiEntityToHuxleyAggregate to have run first for the same entity. Validation
 * adds per-line results to the base results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class OrderProfessionalRepositoryCommandHelper : OrderRepositoryNonMultiCurrencyCommandHelperBase<OrderProfessional, OrderProfessionalLine>
    {
        protected override string ForeignCurrencyNotSupportedErrorMessage
        {
            get { return "A foreign currency is not supported for an order with a professional layout."; }
        }

        public OrderProfessionalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        #region Prep, handy helpers for dependencies
        
        /// <summary>
        /// Holds account and job key maps keyed by UID, built only from lines with a non-null
        /// account or job. Lazy defers each fetch until its Value is first read, then fetches at
        /// most once per instance.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, OrderProfessional order)
            {
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));
                
                GetAccounts = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray())));
            }

            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
        }

        /// <summary>
        /// Replaced on every MapApiEntityToHuxleyAggregate call and shared with later line mapping
        /// on this instance.
        /// </summary>
        private DependentData Data { get; set; }
        #endregion

        public override ISaleOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, OrderProfessional apiEntity, ISaleOrder huxleyAggregate, params object[] args)
        {
            // Overrides whatever layout the caller sent.
            apiEntity.OrderType = OrderLayoutType.Professional;

            //not interested in freight fields; onus on grid users not to fill it
            apiEntity.FreightTaxCode = null;
            // Freight is cleared before the base mapping runs, so none reaches the aggregate.
            apiEntity.Freight = null;

            // Must be set before the base call, because line mapping reads Data.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);

            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(
            bool isForeignBusinessEvent, 
            ApiCompanyFile apiCompanyFile, 
            OrderProfessional apiEntity, 
            ISaleOrder huxleyAggregate, 
            params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, args);

            // For an int-backed enum, GetHashCode returns its underlying integer value, so the
            // property stores the layout's number.
            huxleyAggregate.Properties["Layout"] = new PropertyObject(LayoutType.Professional.GetHashCode());

            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();

            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
        }

        protected override void MapSaleOrderLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, OrderProfessionalLine apiLine, ISaleOrderLineBase huxleyLine, OrderProfessional entity)
        {
            ISaleOrderProfessionalLine professionalLine = huxleyLine as ISaleOrderProfessionalLine;
            if (professionalLine != null)
            {
                professionalLine.Description = apiLine.Description;
                professionalLine.ChangeCtr = apiLine.RowVersion.ToBytes();

                // The line's Total becomes its amount.
                professionalLine.Amount.Value = apiLine.Total; //professional column always set

                // The account is dereferenced without a null check, so a line with no account
                // throws here. A UID missing from the map throws KeyNotFoundException.
                professionalLine.AccountId = Data.GetAccounts.Value[apiLine.Account.UID].Id;
                // The job is optional. A null job gives a null JobId instead of a lookup.
                professionalLine.JobId = apiLine.Job.Maybe<JobLink, int?>(j => Data.GetJobs.Value[j.UID].Id);

                professionalLine.Date = apiLine.Date;
            }

            // Runs for every line, including those that are not professional lines.
            base.MapSaleOrderLine(isForeignBusinessEvent, companyFile, apiLine, huxleyLine, entity);
        }

        protected override ISaleOrderLineBase GetNewLine(ISaleOrderService huxleyAggregateService, OrderProfessionalLine line)
        {
            // Only lines typed as professional get a professional line. Any other type falls back
            // to the base.
            if (line.Type == OrderLineType.ProfessionalLine)
            {
                return huxleyAggregateService.GetNewProfessionalLine();
            }

            return base.GetNewLine(huxleyAggregateService, line);
        }

        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, OrderProfessional apiEntity, ISaleOrder huxleyAggregate)
        {
            // Each line's results from bet are flattened and appended. If Maybe yields null, the
            // empty sequence leaves only the base results.
            return base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                .Concat(apiEntity.Lines
                .Maybe(t => t.SelectMany(bet)) ?? Enumerable.Empty<ValidationResult>());
        }
    }
}
