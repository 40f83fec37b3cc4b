/*
 * Declares the read repository for quotes, two flat DTOs and a generic command helper.
 * QuoteRepository passes a QuoteRepositoryQueryHelperEx built from the log writer to
 * ReadableRepositoryEx. QuoteDto and QuoteLineDto only hold quote header and quote line values and
 * contain no logic. QuoteRepositoryCommandHelper fixes CommandHelperBase2's type arguments to
 * ISaleEvent, ISaleEventService and ICommandContext, limits TQuote to reference types implementing
 * IEntityUid, and passes its log writer and command context on to the base.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The repository for Quote.
    /// </summary>
    public class QuoteRepository : ReadableRepositoryEx<Quote>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QuoteRepository" /> class.
        /// </summary>
        public QuoteRepository(IApiRequestLogWriter requestLogWriter) : base(new QuoteRepositoryQueryHelperEx(requestLogWriter),
            requestLogWriter)
        {
        }

        #endregion

    }

    /// <summary>
    /// Holds the values of a quote header. Nullable properties can be left unset, while Date,
    /// LastModified and the decimal amounts always carry a value, defaulting to zero or
    /// DateTime.MinValue.
    /// </summary>
    public class QuoteDto
    {
        public int RecordId { get; set; }

        /// <summary>
        /// Kept as a raw byte array, so comparisons of two DTOs by this property compare
        /// references, not contents.
        /// </summary>
        public Byte[] ChangeCtr { get; set; }

        public Guid UID { get; set; }

        public string Description { get; set; }

        public Boolean? IsTaxInclusive { get; set; }

        public LayoutType? LayoutValue { get; set; }

        public DateTime Date { get; set; }

        public string CustomerPurchaseOrderNumber { get; set; }

        /// <summary>
        /// Customer and Salesperson are CardLinkDto references and are null when no card is
        /// assigned.
        /// </summary>
        public CardLinkDto Customer { get; set; }

        public double? ChargeForLatePayment { get; set; }

        public double? DiscountForEarlyPayment { get; set; }

        public int? NumberOfDaysForDiscount { get; set; }

        public int? NumberOfDaysForBalanceDue { get; set; }

        public Int16? PaymentType { get; set; }

        /// <summary>
        /// CachedTaxAmount and CachedAmount are non-nullable decimals and read 0 when never set.
        /// </summary>
        public decimal CachedTaxAmount { get; set; }

        public decimal CachedAmount { get; set; }

        public int? CategoryId { get; set; }

        public CardLinkDto Salesperson { get; set; }

        public string Memo { get; set; }

        public string ReferralSource { get; set; }

        public decimal AppliedToDate { get; set; }

        public decimal BalanceDue { get; set; }

        public int? CurrencyId { get; set; }

        public DateTime LastModified { get; set; }

        /// <summary>
        /// Status is a plain int with no enum type attached.
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>
    /// Holds the values of one quote line. ParentSaleQuoteId is an int that ties the line to its
    /// quote.
    /// </summary>
    public class QuoteLineDto
    {
        public int RecordId { get; set; }

        public int ParentSaleQuoteId { get; set; }

        /// <summary>
        /// Type uses the SaleQuoteLineTypes enum, so it defaults to that enum's zero value when
        /// unset.
        /// </summary>
        public SaleQuoteLineTypes Type { get; set; }

        public string Description { get; set; }

        public Byte[] ChangeCtr { get; set; }

        public int LineNumber { get; set; }

        /// <summary>
        /// UnitCount and the price and discount fields are nullable, so a line can have no quantity
        /// or pricing.
        /// </summary>
        public Decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public Decimal? UnitPrice { get; set; }

        public Decimal? UnitPriceInclusive { get; set; }

        public Decimal? DiscountPercent { get; set; }
    }


    /// <summary>
    /// The repository helper for Quote.
    /// </summary>
    public class QuoteRepositoryCommandHelper<TQuote> : CommandHelperBase2<ISaleEvent, TQuote, ISaleEventService, ICommandContext>
        where TQuote : class, IEntityUid
    {


        #region Constructor

        /// <summary>
        /// Constructor for command helper.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public QuoteRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext) { }

        #endregion
    }
}
