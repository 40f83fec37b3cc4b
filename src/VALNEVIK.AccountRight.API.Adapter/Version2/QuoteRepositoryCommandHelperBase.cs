/*
 * Maps a sale quote received through the API onto the Huxley sale-quote aggregate, and guards
 * insert, update and delete for it. MapApiEntityToHuxleyAggregate loads the company's tax codes
 * and layout preference, sets up lazily resolved lookups for the customer, category, freight tax
 * code and salesperson, and validates. It then copies header fields and credit terms, rebuilds the
 * line list and sets tax on each financial line before handing the aggregate to the base helper.
 * TaxCodeLookup, UseHybridLayout and Data are instance state replaced at the start of each mapping
 * call, and the validation and line-mapping code reads them. The insert and update overrides
 * reject foreign-currency requests before delegating to the base.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain;
    using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
    using VALNEVIK.AccountRight.API.Core.Domain.Validation;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.Lines;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.ValueObjects;
    using VALNEVIK.Huxley.BusinessLayer.Entities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;

    /// <summary>
    /// Generic base for quote helpers. It handles header, subtotal and freight lines itself, and
    /// derived classes add item lines by overriding GetNewLine and MapSaleQuoteLine.
    /// </summary>
    public class QuoteRepositoryCommandHelperBase<TEntity, TEntityLine>
        : CommandHelperBase4<ISaleQuote, TEntity, ISaleQuoteService, ICommandContext>
        where TEntity : QuoteWithLines<TEntityLine>
        where TEntityLine : QuoteLine, IQuoteLineBase
    {
        /// <summary>
        /// Reset from the company preferences at the start of every mapping call, so derived
        /// classes read the current company file's setting.
        /// </summary>
        protected bool UseHybridLayout;

        public QuoteRepositoryCommandHelperBase(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        protected override Guid? GetUidFromAggregate(ISaleQuote huxleyAggregate)
        {
            // The UID is reached through the IBusinessDocument view of the aggregate.
            return ((IBusinessDocument)huxleyAggregate).UID;
        }

        /// <summary>
        /// Rebuilt for each mapping call and passed into every tax calculation. It is null until
        /// MapApiEntityToHuxleyAggregate has run.
        /// </summary>
        protected TaxCodeLookup TaxCodeLookup { get; private set; }

        /// <summary>
        /// Per-call cache of surrogate-key lookups, shared by Validate and the mapping steps so
        /// each lookup is resolved at most once.
        /// </summary>
        private DependentData Data { get; set; }

        public override ISaleQuote MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile,
            TEntity apiEntity,
            ISaleQuote huxleyAggregate,
            params object[] args)
        {
            // The tax lookup must be in place before MapLines runs, because both line and freight
            // tax resolution read it.
            this.TaxCodeLookup = new TaxCodeLookup(apiCompanyFile);

            var preferences = apiCompanyFile.CreateService<ICompanyPreferencesService>();
            UseHybridLayout = ((IIntCompanyPreferences)preferences.GetPreferences()).UseHybridLayout;

            // Data has to exist before Validate runs, because the validation lambdas resolve the
            // customer, salesperson, category and freight tax code through it.
            this.Data = new DependentData(this.CommandContext, apiCompanyFile, apiEntity);

            // Validation results from Validate are joined with a customer-change check. The check
            // only applies when the stored quote already has a CardId. If the stored CardId is 12
            // and the request's customer resolves to 15, the error is raised. An unresolved
            // customer compares as 0. ToList forces the deferred checks to run here.
            var validationResults =
                this.Validate(apiEntity, huxleyAggregate)
                    .Concat(
                        huxleyAggregate.CardId.HasValue && huxleyAggregate.CardId
                            != Data.Customer.Value.Maybe(c => c.RecordId, 0)
                                ? new[]
                                      {
                                          new ValidationResult(
                                              ValidationErrorCodes.QuoteInvalidCustomerFound
                                                  .AsError()
                                                  .WithSeverity(Severity.Error)
                                                  .WithMessage(
                                                      "Customer cannot be changed on existing Quote.")
                                                  .AndDetails(JSonPath.PathFor<TEntity, Guid>(
                                                      r => r.Customer.UID))
                                                  .AsResult())
                                      }

                                : new ValidationResult[] { }).ToList();
            // Any result at all aborts the mapping, whatever its severity, and every result is
            // reported in one exception.
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            // A missing line array becomes empty, so the line mapping below can iterate it without
            // a null check.
            apiEntity.Lines = apiEntity.Lines ?? new TEntityLine[0];

            // Row version, UID and number are copied onto the aggregate. A number that is null,
            // empty or only whitespace becomes a null EventId, and any other number is trimmed.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.UID = apiEntity.UID;
            huxleyAggregate.EventId = apiEntity.Number.Maybe(a => a.Trim().NullIfWhiteSpace(), null);

            // The date assignment runs through HandleAssignmentError with the default-date error
            // code and the Date JSON path, so a rejected date is reported against that field.
            HandleAssignmentError(() => { huxleyAggregate.DateOccurred = apiEntity.Date; }, ValidationErrorCodes.QuoteDateCannotBeDefaultValue1900, JSonPath.PathFor<TEntity, DateTime>(s => s.Date));

            huxleyAggregate.ReferenceForCard = apiEntity.CustomerPurchaseOrderNumber;

            #region Set CustomerId

            // Validation has already passed at this point, including the check that the customer
            // card exists.
            huxleyAggregate.CardId = Data.Customer.Value.RecordId;
            #endregion

            #region Set Terms

            // Terms in the request win. Otherwise the customer's default terms are copied, and if
            // there are none the aggregate's credit terms are left unchanged.
            if (apiEntity.Terms != null)
            {
                // Terms Link
                huxleyAggregate.CreditTerms.PaymentType = apiEntity.Terms.PaymentIsDue;
                huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = apiEntity.Terms.DiscountDate;
                huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = apiEntity.Terms.BalanceDueDate;
                huxleyAggregate.CreditTerms.DiscountForEarlyPayment = apiEntity.Terms.DiscountForEarlyPayment;
                huxleyAggregate.CreditTerms.ChargeForLatePayment = apiEntity.Terms.MonthlyChargeForLatePayment;
            }
            else
            {
                TermEntity defaultTerms = this.CommandContext.DefaultTermsHelper.GetCustomerTerms(apiCompanyFile, Data.Customer.Value.RecordId);
                if (defaultTerms != null)
                {
                    // The stored payment type is cast into the API value-object enum imported as
                    // TermsPaymentType.
                    huxleyAggregate.CreditTerms.PaymentType = (TermsPaymentType)defaultTerms.PaymentType;
                    huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = defaultTerms.NumberOfDaysForDiscount;
                    huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = defaultTerms.NumberOfDaysForBalanceDue;
                    huxleyAggregate.CreditTerms.DiscountForEarlyPayment = defaultTerms.DiscountForEarlyPayment;
                    huxleyAggregate.CreditTerms.ChargeForLatePayment = defaultTerms.ChargeForLatePayment;
                }
            }
            #endregion

            #region Set header Values

            // The on-screen tax-inclusive flag is stored as a property. The same request flag also
            // picks the tax-calculation branch in CalculateTaxAmount.
            huxleyAggregate.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(apiEntity.IsTaxInclusive);
            // This is null when the request names no category.
            huxleyAggregate.CategoryId = Data.CategoryId.Value;

            #endregion

            // Lines are mapped after the header fields. The tax lookup set at the top of this
            // method is used here.
            this.MapLines(apiCompanyFile, apiEntity, huxleyAggregate);

            // An empty or null journal memo is replaced by "Sale; " followed by the customer's
            // full card name. For example, a customer named Ann Lee gives "Sale; Ann Lee".
            huxleyAggregate.Memo = string.IsNullOrEmpty(apiEntity.JournalMemo) ? $"Sale; {Data.Customer.Value.GetCardFullname()}" : apiEntity.JournalMemo;
            
            
            //Apply logic for referral source
            ISaleQuoteVoucher saleQuoteVoucher = huxleyAggregate;

            // The referral source is resolved through the surrogate-key helper with
            // isDefaultConvSrc set to true.
            saleQuoteVoucher.ReferralSourceId = this.CommandContext.SurrogateKeyHelper.GetReferralSourceId(apiCompanyFile, apiEntity.ReferralSource, isDefaultConvSrc: true);

            // This is the same memoized salesperson lookup that Validate used, so the card is not
            // looked up a second time.
            huxleyAggregate.SalesPersonId = Data.GetSalespersonCardId();

            saleQuoteVoucher.Status = apiEntity.Status;
            

            // The base helper finishes the mapping with the aggregate as prepared here.
            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        /// <summary>
        /// Rebuilds the aggregate's lines in API order with any freight line last, then sets tax on
        /// each financial line and on the freight line.
        /// </summary>
        private void MapLines(ApiCompanyFile apiCompanyFile, TEntity apiEntity, ISaleQuote huxleyAggregate)
        {
            var huxleyAggregateService = apiCompanyFile.CreateService<ISaleQuoteService>();
            var taxServiceLocal = apiCompanyFile.CreateService<ISaleQuoteServiceLocalTax>();

            ISaleQuoteFreightLine freightLine = null;
            // Freight is mapped only for the Quote, Order and Invoice layouts. For any other
            // layout freightLine stays null, and an existing freight line is dropped when the
            // lines are cleared below.
            if (apiEntity.QuoteType == QuoteLayoutType.Quote
                || apiEntity.QuoteType == QuoteLayoutType.Order
                || apiEntity.QuoteType == QuoteLayoutType.Invoice)
                // Only checking to see if Freight exists. Freight lines are only created on these layouts.
            {
                freightLine = this.MapFreightLine(apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);
            }

            // Each API line is kept paired with its aggregate line so its tax code and total can
            // be used once the lines are in place. Existing lines are matched before the list is
            // cleared.
            IList<Tuple<TEntityLine, ISaleQuoteLineBase>> aggregateLines =
                this.MapNonFreightLines(apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);

            #region Set Lines

            // Only lines present in the request are added back, so any existing line the request
            // omits is removed from the aggregate.
            huxleyAggregate.Lines.Clear();

            foreach (var aggregateLine in aggregateLines)
            {
                huxleyAggregate.Lines.Add(aggregateLine.Item2);
            }

            if (freightLine != null)
            {
                /* add freight line at the end */
                huxleyAggregate.Lines.Add(freightLine);
            }

            // Tax is set only after every line has been added, because CalculateTaxAmount finds
            // each line by its index in Lines. Header and subtotal lines are skipped because they
            // are not financial lines.
            foreach (var line in aggregateLines.Where(l => l.Item2 is ISaleQuoteFinancialLine))
            {
                var financialLine = (ISaleQuoteFinancialLine)line.Item2;
                TEntityLine apiLine = line.Item1;

                this.CalculateTaxOnLine(apiCompanyFile, apiLine, huxleyAggregate, financialLine, apiEntity.IsTaxInclusive, taxServiceLocal);
            }

            if (freightLine != null)
            {
                // Freight uses the request's freight tax code, or the company's default tax code
                // when none is given. The amount is the freight value, or 0 when it is null.
                CalculateTaxAmount(apiCompanyFile, apiEntity.FreightTaxCode.Maybe(t => this.TaxCodeLookup.GetTaxCode(t.UID), () => this.TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]), apiEntity.Freight.GetValueOrDefault(), huxleyAggregate, freightLine, apiEntity.IsTaxInclusive, TaxCodeLookup, taxServiceLocal); // No link to an Amount, because freight amount doesn't show up in the ApiEntity
            }

            #endregion
        }

        /// <summary>
        /// Overridable per-line tax step. By default it uses the line's total and its tax code,
        /// falling back to the company's default tax code when the line has none.
        /// </summary>
        protected virtual void CalculateTaxOnLine(ApiCompanyFile apiCompanyFile, TEntityLine quoteLine, ISaleQuote huxleyAggregate, ISaleQuoteFinancialLine financialLine, bool isTaxInclusive, ISaleQuoteServiceLocalTax taxServiceLocal)
        {
            CalculateTaxAmount(
                apiCompanyFile, 
                quoteLine.TaxCode.Maybe(t => this.TaxCodeLookup.GetTaxCode(t.UID), () => this.TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]), 
                quoteLine.Total,
                huxleyAggregate, 
                financialLine, 
                isTaxInclusive,  
                TaxCodeLookup,
                taxServiceLocal);
        }

        // Create Freight Line
        private ISaleQuoteFreightLine MapFreightLine(ApiCompanyFile apiCompanyFile, Quote apiEntity, ISaleQuote huxleyAggregate, ISaleQuoteService huxleyAggregateService)
        {
            // An existing freight line is reused, otherwise a new one comes from the service.
            // SingleOrDefault throws if the aggregate holds more than one freight line.
            var huxLine =
                huxleyAggregate.Lines.OfType<ISaleQuoteFreightLine>().SingleOrDefault()
                ?? huxleyAggregateService.GetNewFreightLine();

            // The default sale-freight account is filled in only when the line has no account, so
            // an account already on a reused line is kept.
            if (!huxLine.AccountId.HasValue)
            {
                var accountId = this.CommandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile,
                    DefaultAccountSettingType.SaleSaleFreight);
                huxLine.AccountId = accountId;
            }

            // A null freight value is written as 0.
            huxLine.Amount.Value = apiEntity.Freight.GetValueOrDefault();
            
            return huxLine;
        }

        private IList<Tuple<TEntityLine, ISaleQuoteLineBase>> MapNonFreightLines(ApiCompanyFile companyFile,
            TEntity apiEntity,
            ISaleQuote huxleyAggregate,
            ISaleQuoteService huxleyAggregateService)
        {
            // Builds the paired list in request order. Validate has already rejected duplicate
            // RowIDs.
            var lineList = new List<Tuple<TEntityLine, ISaleQuoteLineBase>>();

            foreach (TEntityLine line in apiEntity.Lines)
            {
                // A RowID of 0 means a new line, created according to its type. Any other RowID
                // must match the Id of a line already on the stored quote.
                ISaleQuoteLineBase huxLine =
                    line.RowID == 0
                        ? this.GetNewLine(huxleyAggregateService, line)
                        : huxleyAggregate.Lines.SingleOrDefault(l => l.Id == line.RowID);

                // An unmatched RowID is reported as not found. A null returned by GetNewLine for a
                // new line is not checked here.
                if (huxLine == null && line.RowID != 0)
                {
                    throw new ResourceNotFoundException(ResourceNotFoundErrorCode.NotFoundWithId);
                }

                // Header and subtotal lines get their description and change counter copied here.
                // All other mapping is left to MapSaleQuoteLine.
                if (huxLine is ISaleQuoteHeaderLine headerLine)
                {
                    headerLine.Description = line.Description;
                    headerLine.ChangeCtr = line.RowVersion.ToBytes();
                }
                if (huxLine is ISaleQuoteSubTotalLine subTotalLine)
                {
                    subTotalLine.Description = line.Description;
                    subTotalLine.ChangeCtr = line.RowVersion.ToBytes();
                }

                // Hook called for every line, including new, header and subtotal lines.
                this.MapSaleQuoteLine(companyFile, line, huxLine, apiEntity);

                lineList.Add(new Tuple<TEntityLine, ISaleQuoteLineBase>(line, huxLine));
            }
            return lineList;
        }

        /// <summary>
        /// Empty by default. Derived classes map their own line fields here.
        /// </summary>
        protected virtual void MapSaleQuoteLine(ApiCompanyFile companyFile,
            TEntityLine apiLine,
            ISaleQuoteLineBase huxLine,
            TEntity apiEntity)
        {
        }

        /// <summary>
        /// Creates new header and subtotal lines from the service. Item lines are left to derived
        /// overrides.
        /// </summary>
        protected virtual ISaleQuoteLineBase GetNewLine(ISaleQuoteService huxleyAggregateService,
            TEntityLine line)
        {
            switch (line.Type)
            {
                case QuoteLineType.Header:
                    return huxleyAggregateService.GetNewHeaderLine();

                case QuoteLineType.Subtotal:
                    return huxleyAggregateService.GetNewSubTotalLine();

                default:
                    // Item Lines are defined in a derived class.
                    return null;
            }
        }

        /// <summary>
        /// Tax is set through the local tax service, using the line's position in the aggregate's
        /// Lines. The line must already be in that list before this is called.
        /// </summary>
        protected static void CalculateTaxAmount(
            ApiCompanyFile companyFile, 
            ITaxCode taxCode,
            decimal total, 
            ISaleQuote huxleyAggregate,
            ISaleQuoteFinancialLine eventLine, 
            bool isTaxInclusive,
            TaxCodeLookup taxCodeLookup,
            ISaleQuoteServiceLocalTax taxServiceLocal)
        {
            //get index
            var index = huxleyAggregate.Lines.IndexOf(eventLine);

            //only sets tax locally, it will not calculate total amounts or totals in foreign currency
            if (isTaxInclusive)
            {
                // In tax-inclusive mode the API total is passed to the service together with the
                // tax code and the full tax-code table.
                taxServiceLocal.SetTaxLocally(
                    huxleyAggregate,
                    index,
                    taxCode,
                    total, 
                    taxCodeLookup.TaxCodes);
            }
            else
            {
                // In tax-exclusive mode the overload without a total is used.
                taxServiceLocal.SetTaxLocally(
                    huxleyAggregate,
                    index,
                    taxCode,
                    taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// Builds a deferred sequence, so nothing runs until the caller enumerates it. The lambdas
        /// ignore their uid argument and read the cached lookups in Data instead. It covers the
        /// customer, salesperson, category and freight tax code references, duplicate RowIDs, and
        /// the per-line checks, which receive each line's index.
        /// </summary>
        protected virtual IEnumerable<ValidationResult> Validate(TEntity apiEntity,
            ISaleQuote huxleyAggregate)
        {
            var validations = Enumerable.Empty<ValidationResult>()
                .Concat(apiEntity.Customer.ValidateNonNullCardExists(
                    uid => Data.Customer.Value.Maybe(c => (int?)c.RecordId, null), JSonPath.PathFor<TEntity, Guid>(r => r.Customer.UID)))
                .Concat(
                    apiEntity.Salesperson.ValidateNonNullCardExists(uid => Data.GetSalespersonCardId(),
                        JSonPath.PathFor<TEntity, Guid>(r => r.Salesperson.UID)))
                .Concat(
                    apiEntity.Category.ValidateNonNullCategoryExists(uid => Data.CategoryId.Value, JSonPath.PathFor<TEntity, Guid>(r => r.Category.UID)))
                .Concat(
                    apiEntity.FreightTaxCode.ValidateNonNullTaxCodeExists(
                        t => Data.FreightTaxCodeId.Value,
                        JSonPath.PathFor<TEntity, Guid>(r => r.FreightTaxCode.UID)))
                .Concat(apiEntity.Lines.ValidateNonDuplicateRowIds(JSonPath.PathFor<TEntity, TEntityLine[]>(r => r.Lines)))
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, index)
                    => line.ValidateQuoteLines(index)), Enumerable.Empty<ValidationResult>()))
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, index) => line.ValidateLines(index)), Enumerable.Empty<ValidationResult>()));

            return validations;
        }

        /// <summary>
        /// The primary-key lookup runs before the base delete. Its result is not kept.
        /// </summary>
        protected override void DeleteInternal(ApiCompanyFile apiCompanyFile,
            OperationContext operationContext,
            string surrogateKey,
            IRepositoryQueryHelper queryHelper)
        {
            queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
           
            base.DeleteInternal(apiCompanyFile, operationContext, surrogateKey, queryHelper);
        }

        protected override TEntity InsertInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            TEntity apiEntity,
            OperationContext context,
            Func<IApiCompanyFile, string, TEntity> getEntityFromSurrogateKeyFunc,
            Func<ISaleQuoteService, ISaleQuote> newItemFactory = null,
            params object[] args)
        {
            // New quotes cannot carry a foreign currency. The request is rejected with a 400
            // validation error on the ForeignCurrency field.
            if (apiEntity.ForeignCurrency != null)
            {
                var error = ValidationErrorCodes.QuoteForeignCurrencyNotApplicable;

                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError((int) error,
                        null,
                        error.ToMessage(null).ToString(),
                        "ForeignCurrency",
                        Severity.Error,
                        ((int) error).ToString(), "400"))
                });
            }

            return base.InsertInternal(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, newItemFactory, args);
        }

        /// <summary>
        /// Loads the stored quote first so its currency state can be checked before the base update
        /// runs.
        /// </summary>
        protected override TEntity UpdateInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            TEntity apiEntity,
            OperationContext context,
            int primaryKey,
            Func<IApiCompanyFile, string, TEntity> getEntityFromSurrogateKeyFunc,
            params object[] args)
        {
            var huxleyAggregateService = apiCompanyFile.CreateService<ISaleQuoteService>();
            // Runs through ProfileOperation under the label UpdateInternal=>GetItemById.
            var huxleyAggregate = this.ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");

            if (huxleyAggregate == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.NotFoundWithId);
            }

            // Reject if the TransactionCurrencyId is already set; sales quotes along with invoices under the sales 
            // module are the only transaction types that use a different field to record the same info. 
            // Elsewhere TransactionCurrencyID is used to store both the company currency id or a foreign currency id. 
            // Here it's being used only for company id. Foreign currency for quotes is stored in ForeignCurrencyID 
            // field.
            if (huxleyAggregate.ForeignCurrencyId.HasValue)
            {
                // A stored quote that already has a foreign currency cannot be updated through
                // this path at all.
                throw new MethodNotAllowedException(MethodNotAllowedErrorCode.CreateCompanyFileNotAllowed);
            }

            // The request cannot set a currency on an existing quote either. This is reported as a
            // 400 validation error on ForeignCurrency.
            if (apiEntity.ForeignCurrency != null)
            {
                var error = ValidationErrorCodes.QuoteForeignCurrencyCannotBeUpdated;

                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError((int) error,
                        null,
                        error.ToMessage(null).ToString(),
                        "ForeignCurrency",
                        Severity.Error,
                        ((int) error).ToString(), "400"))
                });
            }

            // The base update runs only after both currency checks pass.
            return base.UpdateInternal(companyFile, apiCompanyFile, apiEntity, context, primaryKey, getEntityFromSurrogateKeyFunc, args);
        }

        /// <summary>
        /// Overload that returns the new UID. It applies the same foreign-currency rejection as the
        /// other insert overload.
        /// </summary>
        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile,
            TEntity apiEntity,
            OperationContext context,
            Func<ISaleQuoteService, ISaleQuote> newItemFactory = null,
            params object[] args)
        {
            if (apiEntity.ForeignCurrency != null)
            {
                var error = ValidationErrorCodes.QuoteForeignCurrencyNotApplicable;

                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError((int) error,
                        null,
                        error.ToMessage(null).ToString(),
                        "ForeignCurrency",
                        Severity.Error,
                        ((int) error).ToString(), "400"))
                });
            }

            return base.InsertInternal(apiCompanyFile, apiEntity, context, newItemFactory, args);
        }

        /// <summary>
        /// Overload that returns the UID. It repeats the same not-found and currency checks before
        /// the base update runs.
        /// </summary>
        protected override Guid UpdateInternal(ApiCompanyFile apiCompanyFile,
            TEntity apiEntity,
            OperationContext context,
            int primaryKey,
            params object[] args)
        {
            var huxleyAggregateService = apiCompanyFile.CreateService<ISaleQuoteService>();
            var huxleyAggregate = this.ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");

            if (huxleyAggregate == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.NotFoundWithId);
            }

            // Reject if the TransactionCurrencyId is already set; sales quotes along with invoices under the sales 
            // module are the only transaction types that use a different field to record the same info. 
            // Elsewhere TransactionCurrencyID is used to store both the company currency id or a foreign currency id. 
            // Here it's being used only for company id. Foreign currency for quotes is stored in ForeignCurrencyID 
            // field.
            if (huxleyAggregate.ForeignCurrencyId.HasValue)
            {
                throw new MethodNotAllowedException(MethodNotAllowedErrorCode.CreateCompanyFileNotAllowed);
            }

            if (apiEntity.ForeignCurrency != null)
            {
                var error = ValidationErrorCodes.QuoteForeignCurrencyCannotBeUpdated;

                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError((int) error,
                        null,
                        error.ToMessage(null).ToString(),
                        "ForeignCurrency",
                        Severity.Error,
                        ((int) error).ToString(), "400"))
                });
            }

            return base.UpdateInternal(apiCompanyFile, apiEntity, context, primaryKey, args);
        }

        /// <summary>
        /// Holds the request's reference lookups, deferred until first used and then cached for the
        /// rest of the mapping call.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, TEntity quote)
            {
                // Resolved by UID and display ID. This gives null when the request has no
                // customer.
                this.Customer = new Lazy<CardEntity>(() => quote.Customer.Maybe(
                    c => commandContext.SurrogateKeyHelper.GetCustomer(apiCompanyFile, quote.Customer.UID, quote.Customer.DisplayID)));

                // Null when the request has no category.
                this.CategoryId = new Lazy<int?>(() => quote.Category.Maybe(c => commandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, c.UID)));

                this.FreightTaxCodeId = new Lazy<int?>(() => quote.FreightTaxCode.Maybe(
                    c => commandContext.SurrogateKeyHelper.GetTaxCodeId(apiCompanyFile, c.UID)));

                // Memoize caches the salesperson result, so validation and mapping share a single
                // employee-card lookup.
                this.GetSalespersonCardId = Extensions.Memoize(() => quote.Salesperson.Maybe(
                    p => commandContext.SurrogateKeyHelper.GetCardId(apiCompanyFile, p.UID, p.DisplayID, CardType.Employee)));
            }

            public Lazy<CardEntity> Customer { get; private set; }

            public Lazy<int?> CategoryId { get; private set; }

            public Lazy<int?> FreightTaxCodeId { get; private set; }

            public Func<int?> GetSalespersonCardId { get; private set; }
        }
    }
}
