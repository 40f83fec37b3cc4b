/*
 * Reads service-layout invoices for query responses, extending the generic invoice-with-lines
 * query helper. GetEntities removes any invoice that has a Product-type line. GetAdditionalLinks
 * collects the distinct job and account IDs across all loaded lines and fetches their links once
 * per kind, storing them on the instance. BuildLine then reads AccountLinks for each line, so
 * GetAdditionalLinks must run before BuildLine.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain.Validation;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using SD.LLBLGen.Pro.ORMSupportClasses;

    /// <summary>
    /// Extended Repository Query Helper for Service Invoices
    /// </summary>
    /// <seealso cref="VALNEVIK.AccountRight.API.Adapter.Version2.InvoiceWithLinesRepositoryQueryHelperEx{VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceService, VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceServiceLine}" />
    internal class InvoiceServiceRepositoryQueryHelperEx : InvoiceWithLinesRepositoryQueryHelperEx<InvoiceService, InvoiceServiceLine>
    {
        public InvoiceServiceRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override InvoiceLayoutType? InvoiceType => InvoiceLayoutType.Service;

        /// <summary>
        /// Keyed by account ID. It is filled by GetAdditionalLinks and read by BuildLine, so it
        /// holds state between those calls.
        /// </summary>
        private Dictionary<int, AccountLink> AccountLinks { get; set; }

        protected override IEnumerable<InvoiceService> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            var invoices = base.GetEntities(apiCompanyFile, filterPredicate);

            // Filter out all invoices with a Product Line
            return invoices
                .Where(i =>
                    !i.Lines.Any(l => l.Type == InvoiceLineType.Product)
                    && !(i.InvoiceType == InvoiceLayoutType.ProductTimesheet && i.InvoiceType == InvoiceLayoutType.ExpenseTimesheet));
        }

        protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<InvoiceLineQueryDto>> lines)
        {
            // Flattens the lines of every invoice, keeps only those with a job ID, and removes
            // duplicates so that each job is fetched once.
            var jobIds = lines
                .SelectMany(line => line.Value.Where(x => x.JobId.HasValue))
                .Select(l => l.JobId.GetValueOrDefault())
                .Distinct()
                .ToArray();

            JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobIds);

            // Account IDs are gathered the same way as job IDs.
            var accountIds = lines
                .SelectMany(line => line.Value.Where(x => x.AccountId.HasValue))
                .Select(l => l.AccountId.GetValueOrDefault())
                .Distinct()
                .ToArray();

            this.AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter, accountIds);
        }

        protected override InvoiceServiceLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            var response = base.BuildLine(eventLine, isTaxInclusive, isForeign);

            response.UnitCount = eventLine.ShipQuantity;
            response.UnitOfMeasure = eventLine.UnitOfMeasure;
            // Tax-inclusive invoices report the inclusive unit amount; otherwise the exclusive
            // amount is used.
            response.UnitPrice = isTaxInclusive ? eventLine.UnitAmountInclusive : eventLine.UnitAmount;
            // A foreign unit price is set only for foreign invoices, otherwise null. Inclusive or
            // exclusive is chosen as for the local price.
            response.UnitPriceForeign = isForeign ? (isTaxInclusive ? eventLine.UnitAmountInclusiveForeign : eventLine.UnitAmountForeign) : default(decimal?);
            response.DiscountPercent = eventLine.DiscountPercent;
            // A line without an account ID is looked up under key 0 through GetValueOrDefault.
            response.Account = this.AccountLinks[eventLine.AccountId.GetValueOrDefault()];

            return response;
        }
    }
}
