/*
 * Maps a service-layout purchase order from the API contract onto the Huxley purchase order
 * aggregate, on top of a multi-currency purchase order base helper. The public mapping entry point
 * marks the order as a service order and builds a DependentData instance holding lazily loaded job
 * and account surrogate-key maps for that order, then delegates to the base. The overridden hooks
 * below fill in service-specific header fields, line fields, tax amounts, new-line creation and
 * validation. Lines read their account and job ids from Data, so it must be set by the entry point
 * before any line is mapped. Foreign-currency orders use the TotalForeign line amounts and get an
 * extra validation that service lines supply them.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Linq;

    using VALNEVIK.AccountRight.API.Version2.Contracts;

    using Huxley.API.Core;
    using Huxley.API.Entities;
    using Huxley.API.Entities.Lines;
    using Huxley.API.Enums;
    using Huxley.API.Services;
    using Huxley.API.Services.OrderQuote;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

    public class PurchaseOrderServiceRepositoryCommandHelper :
        PurchaseOrderRepositoryMultiCurrencyCommandHelperBase<PurchaseOrderService, PurchaseOrderServiceLine>
    {
        public PurchaseOrderServiceRepositoryCommandHelper(
            IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext,
            IMultiCurrencyHelper multiCurrencyHelper)
            : base(requestLogWriter, commandContext, multiCurrencyHelper)
        {
        }

        /// <summary>
        /// Replaced on every MapApiEntityToHuxleyAggregate call. MapPurchaseOrderLine dereferences
        /// it without a null check, so mapping lines before that call on this instance would throw.
        /// </summary>
        private DependentData Data { get; set; }

        public override IPurchaseOrder MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile,
            PurchaseOrderService apiEntity,
            IPurchaseOrder huxleyAggregate,
            params object[] args)
        {
            // Set before delegating so the base mapping sees the service layout on the contract
            // entity.
            apiEntity.OrderType = OrderLayoutType.Service;
            // Built before the base call because the line hooks read it. Creating it runs no
            // lookups, because both maps are Lazy.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderService apiEntity, IPurchaseOrder huxleyAggregate, params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(
                isForeignBusinessEvent,
                apiCompanyFile,
                apiEntity,
                huxleyAggregate,
                args);

            // The layout is stored as a PropertyObject wrapping the integer returned by the enum's
            // GetHashCode.
            huxleyAggregate.Properties["Layout"] =
                new PropertyObject(LayoutType.Service.GetHashCode());
            huxleyAggregate.DocumentActionIntended = apiEntity.OrderDeliveryStatus.MapToDocumentAction();
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
            huxleyAggregate.ShippingMethodId =
                CommandContext.SurrogateKeyHelper.GetShippingMethodId(
                    apiCompanyFile,
                    apiEntity.ShippingMethod,
                    true);
        }

        protected override void MapPurchaseOrderLine(
            bool isForeignBusinessEvent,
            ApiCompanyFile companyFile,
            PurchaseOrderServiceLine line,
            IPurchaseOrderLineBase huxLine,
            PurchaseOrderService entity)
        {
            // The base fields are mapped first. Service-only fields are set only when the target
            // line is an IPurchaseOrderLine, so other line types keep just the base mapping.
            base.MapPurchaseOrderLine(isForeignBusinessEvent, companyFile, line, huxLine, entity);
            var huxleyServiceLine = huxLine as IPurchaseOrderLine;
            if (huxleyServiceLine != null)
            {
                huxleyServiceLine.Description = line.Description;
                huxleyServiceLine.ChangeCtr = line.RowVersion.ToBytes();
                // The IDictionary indexer throws if the account UID is absent from the loaded map.
                // Account is read directly, while a null Job leaves JobId null through Maybe.
                huxleyServiceLine.AccountId = Data.GetAccounts.Value[line.Account.UID].Id;
                huxleyServiceLine.JobId = line.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);

                // A foreign order sets only AmountForeign and leaves Amount untouched. A local
                // order sets only Amount.
                if (isForeignBusinessEvent)
                {
                    huxleyServiceLine.AmountForeign = line.TotalForeign;
                }
                else
                {
                    huxleyServiceLine.Amount.Value = line.Total;
                }
            }
        }

        protected override void CalculateTaxOnLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderServiceLine orderLine, IPurchaseOrder huxleyAggregate, IPurchaseOrderFinancialLine financialLine, bool isTaxInclusive, IPurchaseOrderServiceLocalTax taxServiceLocal)
        {
            // A line without a tax code falls back to the company's default tax code. On a foreign
            // order a missing TotalForeign becomes 0 here; validation reports that case
            // separately.
            CalculateTaxAmount(
                apiCompanyFile,
                orderLine.TaxCode.Maybe(
                    t => TaxCodeLookup.GetTaxCode(t.UID),
                    () => TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]),
                isForeignBusinessEvent
                    ? orderLine.TotalForeign.GetValueOrDefault()
                    : orderLine.Total,
                huxleyAggregate,
                financialLine,
                isTaxInclusive,
                TaxCodeLookup,
                taxServiceLocal);
        }

        protected override IPurchaseOrderLineBase GetNewLine(IPurchaseOrderService huxleyAggregateService, OrderLineType lineType)
        {
            // Only Service lines are created by the service aggregate. Every other line type goes
            // back to the base.
            return lineType == OrderLineType.Service ? huxleyAggregateService.GetNewLine() : base.GetNewLine(huxleyAggregateService, lineType);
        }

        protected override System.Collections.Generic.IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderService apiEntity, IPurchaseOrder huxleyAggregate)
        {
            var errors = base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                .Concat(
                    apiEntity.Lines.Maybe(
                        t => t.SelectMany((l, i) => l.Validate(new object[] { huxleyAggregate }).WithMemberPrefix(i)),
                        Enumerable.Empty<ValidationResult>));

            if (isForeignBusinessEvent)
            {
                errors = errors.Concat(ValidateForeignLine(apiEntity.Lines));
            }

            return errors;
        }

        /// <summary>
        /// Returns one error per non-null Service line that has no TotalForeign.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ValidationResult> ValidateForeignLine(System.Collections.Generic.IEnumerable<PurchaseOrderServiceLine> lines)
        {
            if (lines == null)
            {
                return Enumerable.Empty<ValidationResult>();
            }

            var errors = new System.Collections.Generic.List<ValidationResult>();

            var index = 0;
            // The index advances for every entry, including null and non-service lines, so it
            // always matches the position in Lines. For example, in [service with total, null,
            // service without TotalForeign], the error names Lines[2].TotalForeign.
            foreach (var line in lines)
            {
                if (line != null && line.Type == OrderLineType.Service)
                {
                    if (line.TotalForeign == null)
                    {
                        errors.Add(
                          new ValidationResult(
                              Error.CreateError(
                                  (int)ValidationErrorCodes.JSON_ChildNodeMissing,
                                  null,
                                  string.Format(
                                              "Lines[{1}].{0} is required for a foreign service purchase order",
                                             nameof(line.TotalForeign),
                                              index))));
                    }
                }

                index++;
            }

            return errors;
        }

        /// <summary>
        /// Holds per-order caches of surrogate keys keyed by API UID. Each cache queries the
        /// command context only when its Value is first read.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, PurchaseOrderService order)
            {
                // Only lines that have a job contribute UIDs. Duplicate UIDs are passed through as
                // they are.
                GetJobs =
                    new Lazy<System.Collections.Generic.IDictionary<Guid, ILookup>>(
                        () =>
                            commandContext.SurrogateKeyHelper.GetJobsKeysMap(
                                apiCompanyFile,
                                order.Lines.Maybe(
                                    a =>
                                        a.Where(l => l.Job != null)
                                            .Select(l => l.Job.UID)
                                            .ToArray())));

                // Lines with a null Account are left out here. The line mapping still reads
                // Account on every service line.
                GetAccounts =
                    new Lazy<System.Collections.Generic.IDictionary<Guid, ILookup>>(
                        () =>
                            commandContext.SurrogateKeyHelper.GetAccountsKeysMap(
                                apiCompanyFile,
                                order.Lines.Maybe(
                                    a =>
                                        a.Where(l => l.Account != null)
                                            .Select(l => l.Account.UID)
                                            .ToArray())));
            }

            public Lazy<System.Collections.Generic.IDictionary<Guid, ILookup>> GetJobs { get; private set; }

            public Lazy<System.Collections.Generic.IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
        }
    }
}
