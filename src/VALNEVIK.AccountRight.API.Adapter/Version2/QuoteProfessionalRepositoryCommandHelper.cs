/*
 * Maps a professional-layout quote from the API contract onto a Huxley sale quote aggregate,
 * building on the shared quote helper. MapApiEntityToHuxleyAggregate forces the professional
 * layout, clears freight and creates a DependentData instance. DependentData resolves job and
 * account UIDs to lookups on demand. MapSaleQuoteLine reads those lookups through Data, so it
 * depends on the aggregate mapping having set Data first. GetNewLine creates a professional line
 * when the line type asks for one, and Validate adds per-line results to the base results.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Enums;

    public partial class QuoteProfessionalRepositoryCommandHelper : QuoteRepositoryCommandHelperBase<QuoteProfessional, QuoteProfessionalLine>
    {
        public QuoteProfessionalRepositoryCommandHelper(
            IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, QuoteProfessional quote)
            {
                // Each map is built on first access to Value, from the UIDs of lines that have a
                // Job (or Account). If Lines is null, null is passed as the UID set.
                this.GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetJobsKeysMap(
                        apiCompanyFile, quote.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray()) ?? null));

                this.GetAccounts = new Lazy<IDictionary<Guid, ILookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetAccountsKeysMap(
                        apiCompanyFile, quote.Lines.Maybe(a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray()) ?? null));
            }

            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }

            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
        }

        private DependentData Data { get; set; }

        public override Huxley.API.Entities.ISaleQuote MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile,
            QuoteProfessional apiEntity,
            Huxley.API.Entities.ISaleQuote huxleyAggregate,
            params object[] args)
        {
            apiEntity.QuoteType = QuoteLayoutType.Professional;
            apiEntity.FreightTaxCode = null;
            apiEntity.Freight = null;
            // A new instance is created for every mapped quote, so lookups never carry over from
            // an earlier quote. It is set before the base call, which may map lines that read it.
            this.Data = new DependentData(
                this.CommandContext,
                apiCompanyFile,
                apiEntity);

            base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);

            // For an enum, GetHashCode returns its underlying integer value, so the property
            // stores the numeric layout code.
            huxleyAggregate.Properties["Layout"] = new Huxley.API.Core.PropertyObject(LayoutType.Professional.GetHashCode());
            huxleyAggregate.DocumentActionIntended = apiEntity
                .DeliveryStatus
                .MapToDocumentAction();
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;

            return huxleyAggregate;
        }

        protected override void MapSaleQuoteLine(
            ApiCompanyFile companyFile,
            QuoteProfessionalLine apiLine,
            Huxley.API.Entities.Lines.ISaleQuoteLineBase huxleyLine,
            QuoteProfessional entity)
        {
            var psl = huxleyLine as Huxley.API.Entities.Lines.ISaleQuoteProfessionalLine;
            
            if (psl != null)
            {
                psl.Description = apiLine.Description;
                // Copies the row version into the change counter so the stored line carries the
                // client's version.
                psl.ChangeCtr = apiLine.RowVersion.ToBytes();
                psl.Amount.Value = apiLine.Total;
                // Account is read without a null check, and the UID must be a key in the map built
                // from these same lines.
                psl.AccountId = this.Data.GetAccounts.Value[apiLine.Account.UID].Id;
                // A line without a Job leaves JobId null instead of looking it up.
                psl.JobId = apiLine.Job
                    .Maybe(j => (int?)this.Data.GetJobs.Value[j.UID].Id);
                psl.Date = apiLine.Date;
            }

            // Runs after the professional fields, so the base mapping applies to both line kinds.
            base.MapSaleQuoteLine(companyFile, apiLine, huxleyLine, entity);
        }

        protected override Huxley.API.Entities.Lines.ISaleQuoteLineBase GetNewLine(
            Huxley.API.Services.Entities.ISaleQuoteService huxleyAggregateService,
            QuoteProfessionalLine line)
        {
            if (line.Type == QuoteLineType.Professional)
            {
                return huxleyAggregateService.GetNewProfessionalLine();
            }

            // Any other line type uses the base helper's line creation.
            return base.GetNewLine(huxleyAggregateService, line);
        }

        protected override IEnumerable<ValidationResult> Validate(
            QuoteProfessional apiEntity,
            Huxley.API.Entities.ISaleQuote huxleyAggregate)
        {
            // A null Lines collection adds no results. Otherwise each line is validated with its
            // zero-based index.
            return base.Validate(apiEntity, huxleyAggregate)
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany((l, i) => this.Validate(l, i))) ?? Enumerable.Empty<ValidationResult>());
        }
    }
}
