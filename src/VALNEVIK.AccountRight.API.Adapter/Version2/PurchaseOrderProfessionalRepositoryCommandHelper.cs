/*
 * Maps an incoming professional-layout purchase order onto a Huxley purchase order aggregate.
 * MapApiEntityToHuxleyAggregate sets the layout and builds a fresh DependentData before it hands
 * off to the base mapping. MapPurchaseOrderLine later reads that DependentData to turn account and
 * job UIDs into database ids, so Data must be set first. Header fields, line creation and
 * validation are layered on top of the base class's non-multi-currency behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version1;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.OrderQuote;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class PurchaseOrderProfessionalRepositoryCommandHelper : PurchaseOrderRepositoryNonMultiCurrencyCommandHelperBase<PurchaseOrderProfessional, PurchaseOrderProfessionalLine>
    {
        /// <summary>
        /// Text the non-multi-currency base reports when a foreign currency is supplied for this
        /// layout.
        /// </summary>
        protected override string ForeignCurrencyNotSupportedErrorMessage => "A foreign currency is not supported for a purchase order with a professional layout.";

        public PurchaseOrderProfessionalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// State for the order currently being mapped; each call to MapApiEntityToHuxleyAggregate
        /// replaces it, so it is empty until the first call.
        /// </summary>
        private DependentData Data { get; set; }

        public override VALNEVIK.Huxley.API.Entities.IPurchaseOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, PurchaseOrderProfessional apiEntity, VALNEVIK.Huxley.API.Entities.IPurchaseOrder huxleyAggregate, params object[] args)
        {
            // Forces the professional layout whatever the caller sent, before any base mapping
            // reads the entity.
            apiEntity.OrderType = OrderLayoutType.Professional;
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderProfessional apiEntity, VALNEVIK.Huxley.API.Entities.IPurchaseOrder huxleyAggregate, params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, args);

            // Stores the layout enum as an int property; the query helper filters on this same
            // integer value through its layout alias.
            huxleyAggregate.Properties["Layout"] = new Huxley.API.Core.PropertyObject(VALNEVIK.Huxley.API.Enums.LayoutType.Professional.GetHashCode());
            huxleyAggregate.DocumentActionIntended = apiEntity.OrderDeliveryStatus.MapToDocumentAction();
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
        }

        protected override void MapPurchaseOrderLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, PurchaseOrderProfessionalLine line, IPurchaseOrderLineBase huxLine, PurchaseOrderProfessional entity)
        {
            // Only lines the service created as professional lines get these fields; any other
            // line type skips straight to the base mapping.
            var professionalHuxLine = huxLine as IPurchaseOrderProfessionalLine;
            if (professionalHuxLine != null)
            {
                professionalHuxLine.Date = line.Date;
                professionalHuxLine.Description = line.Description;
                // The long RowVersion is turned back into the byte form of ChangeCtr, the reverse
                // of ToLong in the query helper.
                professionalHuxLine.ChangeCtr = line.RowVersion.ToBytes();
                professionalHuxLine.Amount.Value = line.Total;
                // The first line to reach here runs the accounts lookup once for every line's
                // account UID; an IDictionary indexer throws KeyNotFoundException for a UID that
                // is not in the map.
                professionalHuxLine.AccountId = Data.GetAccounts.Value[line.Account.UID].Id;
                // The job id is looked up only when going through the line's job link, so the jobs
                // map is fetched only when a line's job is read.
                professionalHuxLine.JobId = line.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);
            }
            // Runs after the professional fields are set, so the base sees a fully populated line.
            base.MapPurchaseOrderLine(isForeignBusinessEvent, companyFile, line, huxLine, entity);
        }

        protected override IPurchaseOrderLineBase GetNewLine(IPurchaseOrderService huxleyAggregateService, OrderLineType lineType)
        {
            // Original product lines become professional lines; every other line type is created
            // by the base class.
            return lineType == OrderLineType.OriginalProduct
                ? huxleyAggregateService.GetNewProfessionalLine()
                : base.GetNewLine(huxleyAggregateService, lineType);
        }

        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderProfessional apiEntity, VALNEVIK.Huxley.API.Entities.IPurchaseOrder huxleyAggregate)
        {
            // The per-line results are appended after the base results; the empty sequence given
            // to Maybe stands in when Lines yields nothing.
            return base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany(BusinessFieldIsRequired), Enumerable.Empty<ValidationResult>()));
        }

        /// <summary>
        /// Holds lazily built maps from API UIDs to lookups for the current order's accounts and
        /// jobs, so each map is queried at most once per order. Lines with a null Job or Account
        /// are left out of the UID arrays.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, PurchaseOrderProfessional order)
            {
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));
                GetAccounts = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray())));
            }
            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
        }
    }
}
