/*
 * Maps a service-layout quote from the API onto a Huxley sale quote aggregate, along with its
 * lines, tax and validation. MapApiEntityToHuxleyAggregate stamps the quote type and builds a
 * fresh DependentData before delegating to the base mapper, then copies the header fields that are
 * specific to service quotes. MapSaleQuoteLine reads that shared Data instance, so it relies on
 * Data having been built for the same entity first. Each mapping call replaces Data, so the
 * lookups from one quote never serve another.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel;

    public partial class QuoteServiceRepositoryCommandHelper : QuoteRepositoryCommandHelperBase<QuoteService, QuoteServiceLine>
    {
        public QuoteServiceRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        #region dependent data
        /// <summary>
        /// Per-call lookup state, replaced on every MapApiEntityToHuxleyAggregate call.
        /// </summary>
        private DependentData Data { get; set; }

        /// <summary>
        /// Holds the job and account key maps for one quote. They are wrapped in Lazy, so each
        /// query runs at most once, and only when a line first needs it.
        /// </summary>
        private class DependentData
        {
            #region constructors
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, QuoteService quote)
            {
                // One query covers the UIDs of all lines that have a job. Lines with no job are
                // filtered out so they never reach the lookup.
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, quote.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray()) ) );
                GetAccounts = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile, quote.Lines.Maybe(a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray()) ) );
            }
            #endregion

            #region properties
            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
            #endregion
        }
        #endregion

        public override ISaleQuote MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, QuoteService apiEntity, ISaleQuote huxleyAggregate, params object[] args)
        {
            // The quote type is set before the base mapping runs, so the base sees a service
            // quote.
            apiEntity.QuoteType = QuoteLayoutType.Service;
            // Data is built before the base call, so any line mapping reached through the base
            // finds this entity's lookups.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);

            huxleyAggregate.Properties["Layout"] = new PropertyObject(LayoutType.Sale.GetHashCode());

            huxleyAggregate.Address = apiEntity.ShipToAddress;

            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();

            huxleyAggregate.Comment = apiEntity.Comment;

            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;

            huxleyAggregate.ShippingMethodId = CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);

            return huxleyAggregate;
        }

        #region protected methods

        /// <summary>
        /// Tax work is handed to ServiceLineHelper, with a tax service created for each call. The
        /// cast to ISaleQuoteLine throws if the financial line is of another kind.
        /// </summary>
        protected override void CalculateTaxOnLine(ApiCompanyFile apiCompanyFile, QuoteServiceLine quoteLine, ISaleQuote huxleyAggregate, ISaleQuoteFinancialLine financialLine, bool isTaxInclusive, ISaleQuoteServiceLocalTax taxServiceLocal)
        {
            var taxService = apiCompanyFile.CreateService<ITaxServiceLocal>();
            ServiceLineHelper.CalculateAmount(new CalculateSaleQuoteServiceLineModel(huxleyAggregate, (ISaleQuoteLine)financialLine, quoteLine), isTaxInclusive, TaxCodeLookup, taxServiceLocal, taxService);
        }

        protected override void MapSaleQuoteLine(ApiCompanyFile companyFile, QuoteServiceLine apiLine, ISaleQuoteLineBase huxleyLine, QuoteService entity)
        {
            var serviceQuoteLine = huxleyLine as ISaleQuoteLine;
            if (serviceQuoteLine != null)
            {
                serviceQuoteLine.Description = apiLine.Description;
                // The API row version is turned into bytes and stored as the line's change
                // counter.
                serviceQuoteLine.ChangeCtr = apiLine.RowVersion.ToBytes();
                serviceQuoteLine.Amount.Value = apiLine.Total;
                // Account is read without a null check. If the UID is not in the map, the
                // dictionary indexer throws.
                serviceQuoteLine.AccountId = Data.GetAccounts.Value[apiLine.Account.UID].Id;
                // Job is optional: a null job leaves JobId null, otherwise its id is looked up in
                // the lazy job map.
                serviceQuoteLine.JobId = apiLine.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);
                serviceQuoteLine.UnitOfMeasure = apiLine.UnitOfMeasure;
                serviceQuoteLine.UnitCount = apiLine.UnitCount;
                serviceQuoteLine.UnitAmount = apiLine.UnitPrice;
                serviceQuoteLine.PercentDiscount = apiLine.DiscountPercent;
            }
            // The base mapping runs after the service-specific fields have been set.
            base.MapSaleQuoteLine(companyFile, apiLine, huxleyLine, entity);
        }

        protected override ISaleQuoteLineBase GetNewLine(ISaleQuoteService huxleyAggregateService, QuoteServiceLine line)
        {
            // Service lines come from the aggregate service, and any other line type is left to
            // the base.
            if (line.Type == QuoteLineType.Service)
                return huxleyAggregateService.GetNewLine();

            return base.GetNewLine(huxleyAggregateService, line);
        }

        protected override IEnumerable<ValidationResult> Validate(QuoteService apiEntity, ISaleQuote huxleyAggregate)

        {
            // Header results come first, then the results for each line. If Maybe yields null
            // because there are no lines, an empty sequence is used instead, so Concat never gets
            // null.
            return  base.Validate(apiEntity, huxleyAggregate).Concat(
                ((QuoteWithLines<QuoteServiceLine>)apiEntity).Lines.Maybe(t => t.SelectMany<QuoteServiceLine, ValidationResult>(ValidateLine)) ?? Enumerable.Empty<ValidationResult>());
        }
        #endregion
    }
}
