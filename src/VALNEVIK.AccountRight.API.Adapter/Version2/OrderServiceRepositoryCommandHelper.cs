/*
 * Maps a service order from the API contract onto the sale order aggregate when saving it, and
 * validates it. MapApiEntityToHuxleyAggregate sets the order type, builds a DependentData holder
 * for the incoming entity, then hands over to the base mapping, which calls the overrides here for
 * header details, each line, line tax and new-line creation. DependentData looks up the account
 * and job UIDs used by the lines lazily, so line mapping can find record ids by UID. Validation
 * adds per-line checks and, for foreign-currency orders, requires TotalForeign on each non-null
 * transaction line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using TaxCodeType = VALNEVIK.AccountRight.API.Version2.Contracts.TaxCodeType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class OrderServiceRepositoryCommandHelper :
        OrderRepositoryMultiCurrencyCommandHelperBase<OrderService, OrderServiceLine>
    {


        public OrderServiceRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IMultiCurrencyHelper multiCurrencyHelper)
            : base(requestLogWriter, commandContext, multiCurrencyHelper)
        {
        }

        /// <summary>
        /// Replaced on every MapApiEntityToHuxleyAggregate call and read during line mapping, so
        /// lines must be mapped after that call for the same entity; one helper instance only ever
        /// holds the data of the latest entity.
        /// </summary>
        private DependentData Data { get; set; }

        public override ISaleOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, OrderService apiEntity,
            ISaleOrder huxleyAggregate, params object[] args)
        {
            // Written onto the caller's entity object before the base mapping runs, replacing any
            // order type it carried.
            apiEntity.OrderType = OrderLayoutType.ProductOrder;

            // Built before the base mapping, because the line-mapping overrides that base calls
            // read Data.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);

            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        /// <summary>
        /// Map the Aggregate Transactional Details
        /// </summary>
        /// <param name="apiCompanyFile">Api Company File</param>
        /// <param name="apiEntity">Api Entity</param>
        /// <param name="huxleyAggregate">Huxley Aggregate</param>
        /// <param name="args">Optional Arguments</param>
        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, OrderService apiEntity, ISaleOrder huxleyAggregate, params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, args);

            // GetHashCode on an enum gives its underlying integer, so Layout holds the Automatic
            // value as an int, the same value the query helper's layout filter matches.
            huxleyAggregate.Properties["Layout"] = new PropertyObject(LayoutType.Automatic.GetHashCode());
            huxleyAggregate.Address = apiEntity.ShipToAddress;
            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();


            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
            // The shipping method named on the entity is turned into its record id by the
            // surrogate key helper.
            huxleyAggregate.ShippingMethodId =
                CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
        }


        protected override void MapSaleOrderLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, OrderServiceLine apiLine, ISaleOrderLineBase huxleyLine, OrderService entity)
        {
            base.MapSaleOrderLine(isForeignBusinessEvent, companyFile, apiLine, huxleyLine, entity);

            // Only ISaleOrderLine instances get description, account, job and amount; other line
            // kinds keep only what the base mapping set.
            if (huxleyLine is ISaleOrderLine line)
            {
                line.Description = apiLine.Description;
                line.ChangeCtr = apiLine.RowVersion.ToBytes();
                // The first Value access runs a single account lookup for every account UID on the
                // order; later lines reuse that map.
                line.AccountId = Data.GetAccounts.Value[apiLine.Account.UID].Id;
                // A line without a job gets a null JobId; otherwise the job UID is read from the
                // lazily loaded job map.
                line.JobId = apiLine.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);
                // Foreign orders set only the foreign amount, and local orders set only Amount.
                if (isForeignBusinessEvent)
                {
                    line.AmountForeign = apiLine.TotalForeign;  
                }
                else
                {
                    line.Amount.Value = apiLine.Total;
                }
            }
        }

        protected override void CalculateTaxOnLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, OrderServiceLine orderLine, ISaleOrder huxleyAggregate, ISaleOrderFinancialLine financialLine,
            bool isTaxInclusive, ISaleOrderServiceLocalTax taxServiceLocal)
        {
            // With no tax code on the line, the company's default tax code is used. The taxed
            // amount is TotalForeign (0 when missing) for foreign orders and Total otherwise.
            CalculateTaxAmount(apiCompanyFile, orderLine.TaxCode.Maybe(t => TaxCodeLookup.GetTaxCode(t.UID),
                                               () => TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]), isForeignBusinessEvent ? orderLine.TotalForeign.GetValueOrDefault() : orderLine.Total, huxleyAggregate, financialLine, isTaxInclusive, TaxCodeLookup, taxServiceLocal);
        }

        protected override ISaleOrderLineBase GetNewLine(ISaleOrderService huxleyAggregateService, OrderServiceLine line)
        {

            // Transaction lines get a plain new line from the service, while every other line type
            // is left to the base.
            return line.Type == OrderLineType.Transaction
            ? huxleyAggregateService.GetNewLine()
            : base.GetNewLine(huxleyAggregateService, line);
        }

        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent,
            ApiCompanyFile apiCompanyFile, OrderService apiEntity, ISaleOrder huxleyAggregate)
        {
            // Per-line checks run only when Lines is non-null, and each line passes its zero-based
            // position in the list as the index.
            var validations = base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                                  .Concat(apiEntity.Lines.Maybe(t => t.SelectMany((i, index) => ValidateLine(i, index)), Enumerable.Empty<ValidationResult>()));

            if (isForeignBusinessEvent)
            {
                validations = validations.Concat(ValidateForeignLine(apiEntity.Lines));
            }

            return validations;
        }

        /// <summary>
        /// The position counter goes up for every entry, even null and non-transaction ones, so
        /// messages point at the real list position. Example: for [header, transaction without
        /// TotalForeign] the message names Lines[1].TotalForeign.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateForeignLine(IEnumerable<OrderServiceLine> lines)
        {
            if (lines is null)
                return Enumerable.Empty<ValidationResult>();

            var validationResults = new List<ValidationResult>();
            var itemIndex = 0;
            foreach (var line in lines)
            {
                if (line is null || line.Type != OrderLineType.Transaction)
                {
                    itemIndex++;
                    continue;
                }

                if (line.TotalForeign == null)
                {
                    validationResults.Add(new ValidationResult(Error.CreateError(
                                              ValidationErrorCodes.RequiredForeignCurrencyForField,
                                              null, ValidationErrorCodes.RequiredForeignCurrencyForField.ToMessage(JSonPath.PathFor<InvoiceServiceLine, decimal?>(l => l.TotalForeign)),
                                              string.Format("Lines[{0}].{1} is required for a foreign service order", itemIndex, nameof(OrderServiceLine.TotalForeign)))));
                }

                itemIndex++;

            }
            return  validationResults;
        }

        /// <summary>
        /// Holds lazy UID-to-record maps for the jobs and accounts used by one order; each map is
        /// fetched at most once, on its first Value access.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, OrderService order)
            {
                // Only lines that have a job add their UID to the request.
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() =>commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, 
                    order.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));

                GetAccounts = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile,
                      order.Lines.Maybe(a => a.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray())));
            }


            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }

            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }


        }
    }
}
