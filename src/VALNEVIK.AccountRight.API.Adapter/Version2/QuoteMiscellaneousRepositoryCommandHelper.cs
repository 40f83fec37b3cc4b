/*
 * Maps an API miscellaneous-layout quote onto a Huxley sale quote aggregate, building on the
 * shared quote helper base. The public mapping method normalises the incoming quote and stores a
 * DependentData for it in Data. Only then does it call the base mapping. MapSaleQuoteLine reads
 * account and job ids from Data, so Data has to be set for the current quote before any line is
 * mapped. GetNewLine and Validate add handling for miscellaneous lines on top of the base
 * behaviour.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Huxley.API.Core;
    using Huxley.API.Entities;
    using Huxley.API.Entities.Lines;
    using Huxley.API.Enums;
    using Huxley.API.Services.Entities;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;

    using Quote = VALNEVIK.AccountRight.API.Version2.Contracts.QuoteMiscellaneous;
    using QuoteLine = VALNEVIK.AccountRight.API.Version2.Contracts.QuoteMiscellaneousLine;

    #endregion

    /// <summary>
    /// The quote miscellaneous repository command helper.
    /// </summary>
    public partial class QuoteMiscellaneousRepositoryCommandHelper : QuoteRepositoryCommandHelperBase<Quote, QuoteLine>
    {
        #region Constructors and Destructors

        public QuoteMiscellaneousRepositoryCommandHelper(VALNEVIK.AccountRight.API.Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        #endregion

        #region Properties

        private DependentData Data { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The map api entity to huxley aggregate.
        /// </summary>
        /// <param name="apiCompanyFile">
        /// The api Company File.
        /// </param>
        /// <param name="apiEntity">
        /// The api entity.
        /// </param>
        /// <param name="huxleyAggregate">
        /// The huxley aggregate.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        /// <returns>
        /// The <see cref="ISaleQuote"/>.
        /// </returns>
        public override ISaleQuote MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile, Quote apiEntity, ISaleQuote huxleyAggregate, params object[] args)
        {
            // The layout type and the cleared freight fields are written onto the API entity
            // before the base mapping runs, so the base mapping only ever sees null freight values
            // for this layout.
            apiEntity.QuoteType = QuoteLayoutType.Miscellaneous;

            // Miscellaneous interact quotes cannot have freight
            apiEntity.FreightTaxCode = null;
            apiEntity.Freight = null;

            // Data is replaced on every call. Its lookups are lazy, so no key query runs until a
            // line first reads them.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);

            // The layout is stored as the enum's hash code, which for an enum is its underlying
            // integer value.
            huxleyAggregate.Properties["Layout"] = new PropertyObject(LayoutType.Miscellaneous.GetHashCode());

            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;

            return huxleyAggregate;
        }

        #endregion

        #region Methods

        protected override void MapSaleQuoteLine(
             ApiCompanyFile companyFile, QuoteLine apiLine, ISaleQuoteLineBase huxleyLine, Quote entity)
        {
            // Only miscellaneous lines get a description, change counter, amount, account and job
            // here. Every line, whatever its type, then goes on to the base mapping.
            if (huxleyLine is ISaleQuoteMiscellaneousLine)
            {
                var line = (ISaleQuoteMiscellaneousLine)huxleyLine;

                line.Description = apiLine.Description;
                line.ChangeCtr = apiLine.RowVersion.ToBytes();
                line.Amount.Value = apiLine.Total;

                // Each miscellaneous line needs an Account whose UID is in the resolved map,
                // otherwise the dictionary indexer throws. The first read runs one batched query
                // for the account UIDs of all lines.
                line.AccountId = Data.GetAccounts.Value[apiLine.Account.UID].Id;
                // Job is optional: a line without a Job gets a null JobId, and one with a Job gets
                // the id from the lazily built jobs map.
                line.JobId = apiLine.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);
            }

            base.MapSaleQuoteLine(companyFile, apiLine, huxleyLine, entity);
        }

        protected override ISaleQuoteLineBase GetNewLine(ISaleQuoteService huxleyAggregateService, QuoteLine line)
        {
            // Lines of miscellaneous type are created through the service's miscellaneous factory,
            // and any other type is left to the base.
            if (line.Type == QuoteLineType.Miscellaneous)
            {
                return huxleyAggregateService.GetNewMiscellaneousLine();
            }

            return base.GetNewLine(huxleyAggregateService, line);
        }

        protected override IEnumerable<ValidationResult> Validate(Quote apiEntity, ISaleQuote huxleyAggregate)
        {
            // The base results are followed lazily by the results of applying bdo to each line.
            // When Lines is null, the per-line part is an empty sequence.
            return
                base.Validate(apiEntity, huxleyAggregate)
                .Concat(apiEntity.Lines.Maybe(l => l.SelectMany(bdo), Enumerable.Empty<ValidationResult>()));
        }

        /// <summary>
        /// A collection of data that is required by this repository that needs to be retrieved for this transaction
        /// </summary>
        private class DependentData
        {
            public DependentData(
                ICommandContext commandContext, ApiCompanyFile apiCompanyFile, Quote quote)
            {
                // The job UIDs of all lines that have a Job are sent in a single request, and only
                // when Value is first read.
                this.GetJobs = new Lazy<IDictionary<Guid, ILookup>>(
                    () => commandContext.SurrogateKeyHelper.GetJobsKeysMap(
                        apiCompanyFile, quote.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));

                this.GetAccounts = new Lazy<IDictionary<Guid, ILookup>>(
                    () => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(
                        apiCompanyFile,
                        quote.Lines.Maybe(a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray())));
            }

            public Lazy<IDictionary<Guid, ILookup>> GetJobs
            {
                get;
                private set;
            }

            public Lazy<IDictionary<Guid, ILookup>> GetAccounts
            {
                get;
                private set;
            }
        }

        #endregion
    }
}
