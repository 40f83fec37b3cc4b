/*
 * Maps an API supplier payment onto a Huxley pay-bill event aggregate, validates it, and on insert
 * saves it through the pay-bill container service. Control runs from InsertInternal into
 * MapApiEntityToHuxleyAggregate. That method builds the per-call DependentData lookups in the
 * _data field and runs Validate and the pay-from account check. It throws one ValidationException
 * carrying every result before any header field is written. Validate and the insert-only mapping
 * read _data, so they must run after MapApiEntityToHuxleyAggregate has set it for the current
 * request. Lines are mapped only on insert, one aggregate line per purchase, and
 * TranslateHuxleyValidation turns Huxley validation codes back into API results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Utilities;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    public partial class SupplierPaymentRepositoryCommandHelper : CommandHelperBase4<IPayBillEvent, SupplierPayment, IPayBillEventService, ICommandContext>
    {
        /// <summary>
        /// Holds deferred lookups for one SupplierPayment request: the supplier card, and the
        /// linked bills and purchase orders keyed by purchase UID. Nothing is queried until a
        /// delegate is invoked, and each delegate is wrapped in Extensions.Memoize so validation
        /// and mapping can reuse the lookup.
        /// </summary>
        class DependentData
        {
            public Func<IDictionary<Guid, PurchaseOrderWithBalanceDto>> GetPurchaseOrderDtos { get; private set; }
            public Func<CardDetailsDto> Supplier { get; private set; }
            public Func<IDictionary<Guid, BusinessEventDto>> GetBusinessEventDtos { get; private set; }

            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity)
            {
                // Resolves the supplier card from both the UID and the DisplayID of the supplier
                // link, restricted to supplier cards. Validate's supplier check, the default memo
                // and MapOnInsertOnly all read it.
                Supplier = Extensions.Memoize(() =>
                    commandContext.SurrogateKeyHelper.GetCardDetails(apiCompanyFile, apiEntity.Supplier.UID ,apiEntity.Supplier.DisplayID, CardType.Supplier));
                // Only Purchase-typed lines feed this lookup, and Distinct collapses repeated
                // UIDs, so two lines paying the same bill request it once.
                GetBusinessEventDtos =
                    Extensions.Memoize(
                            () =>
                                commandContext.SurrogateKeyHelper.GetBusinessEventDtos(apiCompanyFile,
                                    apiEntity.Lines.Where(t => t.Type == SupplierPaymentLineType.Purchase).Select(p => p.Purchase.UID).Distinct().ToArray()));

                // Same pattern for PurchaseOrder-typed lines, whose order UID is also carried in
                // Purchase.UID.
                GetPurchaseOrderDtos = Extensions.Memoize(() =>
                    commandContext.SurrogateKeyHelper.GetPurchaseOrderDtos(apiCompanyFile, 
                        apiEntity.Lines.Where(t => t.Type == SupplierPaymentLineType.PurchaseOrder).Select(p => p.Purchase.UID).Distinct().ToArray(), false));
            }
        }

        /// <summary>
        /// Replaced on every MapApiEntityToHuxleyAggregate call and read later by Validate and the
        /// insert-only mapping. Two concurrent mappings on one instance would overwrite each
        /// other's lookups.
        /// </summary>
        private DependentData _data = null;

        public SupplierPaymentRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Builds a fresh aggregate from the supplied factory, or from the service's GetNewItem,
        /// and maps the request onto it as an insert. It then hands the aggregate to the container
        /// service inside a PayBillContainer. The UID is read from the container the service
        /// returns, not from the aggregate passed in.
        /// </summary>
        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity, OperationContext context,
            Func<IPayBillEventService, IPayBillEvent> newItemFactory = null, params object[] args)
        {
            var newPayBill = (newItemFactory ?? (a => a.GetNewItem()))(apiCompanyFile.CreateService<IPayBillEventService>());

            // Passing true as the only extra argument makes the mapper treat this as an insert, so
            // card, address, statement text and lines are mapped. If the request is invalid the
            // mapper throws before the container service is reached.
            PayBillContainer container = new PayBillContainer
            {
                PayBill = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, newPayBill, true), "InsertInternal=>MapApiEntityToHuxleyAggregate")
            };

            var containerService = apiCompanyFile.CreateService<IPayBillContainerService>();
            IPayBillContainer result = null;

            // The out result exists only after this call, so the UID lookup below must come after
            // it.
            ProfileOperation(() => containerService.ProcessContainerPayBill(container, out result), "InsertInternal=>ProcessContainerPayBill");

            return GetUidFromAggregate(result.PayBill).Value;
        }

        /// <summary>
        /// Inserts, then reloads the saved payment through the caller's lookup using the new UID as
        /// a string surrogate key. The caller therefore receives the entity as stored rather than
        /// the request.
        /// </summary>
        protected override SupplierPayment InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity, OperationContext context, Func<IApiCompanyFile, string,
            SupplierPayment> getEntityFromSurrogateKeyFunc, Func<IPayBillEventService, IPayBillEvent> newItemFactory = null, params object[] args)
        {
            var surrogateKey = InsertInternal(apiCompanyFile, apiEntity, context, newItemFactory, args);
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()), "InsertInternal=>getEntityFromSurrogateKeyFunc");
        }

        /// <summary>
        /// Maps header fields for both insert and update. A leading true bool in args marks an
        /// insert; anything else, including an empty args array, means update.
        /// </summary>
        public override IPayBillEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity, IPayBillEvent huxleyAggregate, params object[] args)
        {
            _data = new DependentData(CommandContext, apiCompanyFile, apiEntity);

            // insert?
            var isInsert = args.Any() && args.First() is bool && (bool) args.First();

            // Supplies the currency, account, purchase and supplier lookups used throughout
            // Validate.
            var context = new SupplierPaymentDataContext(apiCompanyFile, CommandContext, apiEntity);

            // NOTE: LocalCurrencyCode will be null (never empty or whitespace) if it is single-currency
            var localCurrencyOfCompanyFile = context.GetCurrencyByCode(apiCompanyFile.LocalCurrencyCode);
            // Null means the request names no foreign currency (missing link or empty UID), which
            // IsLocalPayment treats as a local payment.
            var foreignCurrencyOfPayment = LoadForeignCurrencyDetails(context, apiEntity.ForeignCurrency);

            // Null Lines become an empty list here, so Validate's bill and order split never sees
            // null; other checks still read apiEntity.Lines directly.
            var lines = apiEntity.Lines.GetValueOrEmpty().ToList();

            // Runs while the aggregate still holds its stored values, because the currency and
            // other header assignments below happen only after validation passes. The update
            // checks compare against those stored values.
            var validationResults = Validate(context, apiCompanyFile, apiEntity, localCurrencyOfCompanyFile,
                foreignCurrencyOfPayment, lines, huxleyAggregate, isInsert).ToList();

            // Get the account on the header as we look up the validation codes for local subclassed events differently
            int? accountId;
            // Checked after Validate so its error joins the same list. The resolved accountId is
            // written to the header and used for the Australian statement text.
            var accountIdValidationResult = GetAndValidateAccountId(apiCompanyFile, apiEntity, out accountId);

            if (accountIdValidationResult != null)
            {
                validationResults.Add(accountIdValidationResult);
            }

            // All collected errors are thrown together and nothing below runs, so an invalid
            // request leaves the aggregate unchanged.
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            // note: we don't want a not null check here on currency as the ForeignCurrency
            // property can be null for a Local type payment
            // in fact, we .. cant have a non-null ForeignCurrency for a local payment since the ForeignCurrency property
            // does not exist on the aggregate
            if (!IsLocalPayment(localCurrencyOfCompanyFile, foreignCurrencyOfPayment))
            {
                huxleyAggregate.ForeignCurrencyId = foreignCurrencyOfPayment.RecordId;
                // Reached only for a foreign payment, so foreignCurrencyOfPayment is non-null
                // here. When the request omits the exchange rate, the currency's global rate is
                // stored instead; for example, no rate on a currency whose global rate is 0.65
                // stores 0.65.
                huxleyAggregate.ForeignCurrencyCode = foreignCurrencyOfPayment.Code;
                // apiEntity.CurrencyExchangeRate can be null for a payment that has the same currency as the company file... there is no foreign currency to be converted to
                huxleyAggregate.CurrencyExchangeRate = apiEntity.CurrencyExchangeRate ?? foreignCurrencyOfPayment.GlobalExchangeRate;
            }

            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();

            huxleyAggregate.EventId = apiEntity.PaymentNumber.Maybe(a => a.Trim().NullIfWhiteSpace());
            huxleyAggregate.DateOccurred = apiEntity.Date;
            // The ?? binds looser than +, so a null Memo becomes "Payment; " plus the supplier's
            // formatted name, e.g. "Payment; Supplier A". A non-null Memo, even empty, is kept,
            // and the supplier lookup is then not invoked here.
            huxleyAggregate.Memo = apiEntity.Memo ?? "Payment; " + _data.Supplier().CardFormattedName;

            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus;

            huxleyAggregate.AccountId = accountId;

            // Card, payee address, statement text and lines are written only on insert; on update
            // they keep their stored values.
            if (isInsert) MapOnInsertOnly(apiCompanyFile, apiEntity, huxleyAggregate, accountId);

            return huxleyAggregate;
        }

        /// <summary>
        /// Lazy iterator: the lookup by the request's UID runs only when Validate's final ToList
        /// enumerates it. A null or empty result yields nothing, and any match yields one
        /// CorrespondentRecordAlreadyExists error.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateUniqueSupplierPayment(
            ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity)
        {
            var result = CommandContext.SurrogateKeyHelper.GetBusinessEventIds(apiCompanyFile, new[] { apiEntity.UID });
            if (result != null && result.Any())
            {
                yield return new ValidationResult(ValidationErrorCodes.CorrespondentRecordAlreadyExists,
                    JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, Guid>(c => c.UID),
                    Severity.Error,
                    string.Format("Payment with {0} already exists", apiEntity.UID));
            }
        }

        /// <summary>
        /// Reports at most one kind of problem. Local-currency purchases come first, then purchases
        /// in another foreign currency, and only if both pass, lines missing AmountAppliedForeign.
        /// Item2 of each map value is read as the purchase's foreign currency id, with null meaning
        /// local.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateForeignPayment(
            SupplierPayment apiEntity,
            CurrencyDto foreignCurrencyOfPayment,
            IDictionary<Guid, Tuple<int, int?>> billsMap,
            IDictionary<Guid, Tuple<int, int?>> ordersMap,
            bool isInsert)
        {
            var validationResults = new List<ValidationResult>();

            // Bills and orders on a foreign payment must be for non-local currency
            var localItems = billsMap.Concat(ordersMap).Where(item => !item.Value.Item2.HasValue).ToList();
            // Returning here skips the remaining checks, so a request mixing local and
            // wrong-currency purchases reports only the local ones.
            if (localItems.Any())
            {
                return localItems.Select(item => new ValidationResult(Error.CreateError(
                    (int)ValidationErrorCodes.CannotCreateOrUpdateForeignPaymentForLocalPurchase,
                    message: "Cannot create/update a foreign payment for a local purchase",
                    longMessage: string.Format("Line[{0}] is a local purchase", GetLineIndexByPurchaseUID(apiEntity, item.Key)),
                    severity: Severity.Error,
                    errorCode: ValidationErrorCodes.CannotCreateOrUpdateForeignPaymentForLocalPurchase.ToString(),
                    correlationId: "400")));
            }

            // all bills and orders on a foreign payment must be for the same non-local currency as payment
            var invalidItems =
                billsMap.Concat(ordersMap)
                    .Where(item => item.Value.Item2 != foreignCurrencyOfPayment.RecordId)
                    .ToList();
            // A null Item2 would also differ from the payment's RecordId, but such items already
            // returned above. This check therefore catches only purchases in a different foreign
            // currency.
            if (invalidItems.Any())
            {
                return invalidItems.Select(item => new ValidationResult(Error.CreateError(
                    (int)ValidationErrorCodes.CannotCreateOrUpdateForeignPaymentIfDifferentCurrency,
                    message: "Cannot create/update a foreign payment with a different currency",
                    longMessage: string.Format("Purchase on Line[{0}] has a different currency to the Payment being made.", GetLineIndexByPurchaseUID(apiEntity, item.Key)),
                    severity: Severity.Error,
                    errorCode: ValidationErrorCodes.CannotCreateOrUpdateForeignPaymentIfDifferentCurrency.ToString(),
                    correlationId: "400")));
            }

            // All Lines on a Foreign Payment must have an AmountAppliedForeign value
            EnumerableExtensions.ForEach(apiEntity.Lines, line =>
            {
                // Index of the first line with this purchase UID, so two lines paying the same
                // bill both report the first line's index.
                var lineIndex = GetLineIndexByPurchaseUID(apiEntity, line.Purchase.UID);
                if (!line.AmountAppliedForeign.HasValue)
                {
                    validationResults.Add(new ValidationResult(Error.CreateError((int)ValidationErrorCodes.RequiredField,
                        message: ValidationCodeExtension.ToMessage(ValidationErrorCodes.RequiredField, JSonPath.PathFor<SupplierPaymentLine, decimal?>(l => l.AmountAppliedForeign)),
                        longMessage:
                            $"{nameof(SupplierPaymentLine.AmountAppliedForeign)} of Line[{lineIndex}] is required for a foreign payment",
                        severity: Severity.Error,
                        errorCode: ValidationErrorCodes.RequiredField.ToString(),
                        correlationId: "400")));
                }
            });

            return validationResults;
        }

        /// <summary>
        /// Any linked bill or order whose map entry carries a foreign currency id is an error.
        /// Insert and update use different error codes but the same message.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLocalPayment(
            SupplierPayment apiEntity,
            IDictionary<Guid, Tuple<int, int?>> invoicesMap,
            IDictionary<Guid, Tuple<int, int?>> ordersMap,
            bool isInsert)
        {
            // When creating a payment there are seperate validation messages to updating
            var errorCode = isInsert ? ValidationErrorCodes.LocalPaymentCannotContainForeignPurchases : ValidationErrorCodes.CannotUpdateLocalPaymentForForeignPurchase;

            // Bills and orders on a local payment cannot be for non-local currency
            var invalidItems =
                invoicesMap.Concat(ordersMap)
                    .Where(item => item.Value.Item2.HasValue)
                    .ToList();
            if (invalidItems.Any())
            {
                return invalidItems.Select(item => new ValidationResult(Error.CreateError(
                    (int)errorCode,
                    message: "Cannot create/update a local payment for a foreign purchase",
                    longMessage: string.Format("Lines[{0}].Purchase.UID", GetLineIndexByPurchaseUID(apiEntity, item.Key)),
                    severity: Severity.Error,
                    errorCode: errorCode.ToString(),
                    correlationId: "400")));
            }

            return Enumerable.Empty<ValidationResult>().ToList();
        }

        /// <summary>
        /// Materialises Lines and returns the first matching index, or -1 from List.FindIndex when
        /// none matches; the index is used only in error text.
        /// </summary>
        private int GetLineIndexByPurchaseUID(SupplierPayment apiEntity, Guid guid)
        {
            return apiEntity.Lines.ToList().FindIndex(invoice => invoice.Purchase.UID == guid);
        }

        /// <summary>
        /// Builds the error list in stages. A foreign currency on a single-currency file returns
        /// that one error immediately. Common checks come next: supplier, account, and either
        /// uniqueness or the update rules. An update returns after its rules, so line checks run
        /// only for inserts that have at least one line. Concat is lazy until the final ToList.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(SupplierPaymentDataContext context, ApiCompanyFile apiCompanyFile,
            SupplierPayment apiEntity,
            CurrencyDto localCurrencyOfCompanyFile,
            CurrencyDto foreignCurrencyOfPayment,
            List<SupplierPaymentLine> lines,
            IPayBillEvent huxleyAggregate,
            bool isInsert)
        {
            // Every line not typed PurchaseOrder counts as a bill here, whereas DependentData
            // looks up only Purchase-typed lines.
            var lineBills = lines.Where(t => t.Type != SupplierPaymentLineType.PurchaseOrder);
            var lineOrders = lines.Where(t => t.Type == SupplierPaymentLineType.PurchaseOrder);

            // NOTE: LocalCurrencyCode will be null (never empty or whitespace) if it is single-currency

            // first validate that we can accept a foreign currency payment
            if (!apiCompanyFile.IsMultiCurrencyFile && apiEntity.ForeignCurrency != null)
            {
                // This early return also keeps IsLocalPayment from running for a single-currency
                // file whose payment names a currency.
                return new List<ValidationResult>
                {
                    new ValidationResult(
                        Error.CreateError((int)ValidationErrorCodes.CannotCreateForeignCurrencyPaymentForSingleCurrencyCompanyFile,
                            null,
                            "A payment with a foreign currency is not supported", "A payment with a foreign currency is not supported by this company file",
                            Severity.Error,
                            ValidationErrorCodes.CannotCreateForeignCurrencyPaymentForSingleCurrencyCompanyFile.ToString(), "400"))
                };
            }

            var isLocalPayment = IsLocalPayment(localCurrencyOfCompanyFile, foreignCurrencyOfPayment);

            var purchaseLinks = lineBills.Select(t => t.Purchase.UID).Distinct().ToArray();
            var orderLinks = lineOrders.Select(t => t.Purchase.UID).Distinct().ToArray();
            // Both maps are keyed by distinct purchase UID; the checks below read Item2 of each
            // value as the purchase's foreign currency id.
            var billsMap = context.GetBusinessEventIdsWithForeignCurrency(purchaseLinks);
            var ordersMap = context.GetOrderIdsWithForeignCurrency(orderLinks);

            int? foreignCurrencyOfPaymentRecordId = default(int?);
            // Resolves the requested currency UID to its record id for the update comparison
            // below. It stays null when no currency is given or the query finds none.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                if (apiEntity.ForeignCurrency != null)
                {
                    foreignCurrencyOfPaymentRecordId = adapter.FetchQuery<CurrencyFieldsQueryEntity>(CurrencyLookup.GetPrimaryKeyQuery(apiEntity.ForeignCurrency.UID.ToString())).FirstOrDefault()?.RecordId;
                }
            }

            // Read before any mapping, so on update this is the stored currency id.
            var existingForeignCurrencyId = huxleyAggregate.ForeignCurrencyId;

            var validationResult = Enumerable.Empty<ValidationResult>();
            // Common Validation
            validationResult = validationResult.Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.Supplier,
                uid => _data.Supplier().Maybe(c => (int?)c.CardRecordId), JSonPath.PathFor<SupplierPayment, Guid>(r => r.Supplier.UID)));
            validationResult = validationResult.Concat(BaseLinkValidator.ValidateNonNullLinkedEntityExists(apiEntity.Account, context.GetAccountId,
                JSonPath.PathFor<SupplierPayment, Guid>(cp => cp.Account.UID)));
            if (isInsert)
            {
                validationResult = validationResult.Concat(ValidateUniqueSupplierPayment(apiCompanyFile, apiEntity));
            }
            else
            {
                var businessEventIds = CommandContext.SurrogateKeyHelper.GetBusinessEventIds(apiCompanyFile, new[] { apiEntity.UID });
                // Anything other than exactly one match, including a null result, reports NotFound
                // and skips the currency and rate checks.
                if (businessEventIds == null || businessEventIds.Count != 1)
                {
                    validationResult = validationResult.Concat(new[]
                    {
                        FluentExtensions.AsResult(FluentExtensions.AsError(ValidationErrorCodes.NotFoundError).WithMessage($"Payment {apiEntity.UID} is not found")
                            .AndDetails(JSonPath.PathFor<SupplierPayment, Guid>(pe => pe.UID)).WithSeverity(Severity.Error))
                    });
                }
                else
                {
                    // Ensure foreign currency is not changed on update (even to a null/local)
                    if (foreignCurrencyOfPaymentRecordId != existingForeignCurrencyId)
                    {
                        // Any change is rejected, including removing the currency from a foreign
                        // payment or adding one to a local payment. For example, stored id 3
                        // against a request resolving to 5 fails, and so does stored 3 against no
                        // currency; null against null passes.
                        validationResult = validationResult.Concat(new[]
                        {
                            FluentExtensions.AsResult(
                                FluentExtensions.AsError(ValidationErrorCodes.CannotUpdateForeignPaymentForNonZeroCurrencyExchangeRate)
                                    .WithMessage(ValidationCodeExtension.ToMessage(ValidationErrorCodes.CannotUpdateForeignPaymentForNonZeroCurrencyExchangeRate,
                                        JSonPath.PathFor<SupplierPayment, Guid>(pe => pe.UID))).AndDetails("Foreign Payment - Currency")
                                    .WithSeverity(Severity.Error))
                        });
                    }
                    // Ensure Exchange Rate is not changed on update
                    if (apiEntity.CurrencyExchangeRate != huxleyAggregate.CurrencyExchangeRate)
                    {
                        // The request's rate is compared directly with the stored one, so a
                        // request that omits the rate while the payment has a stored rate counts
                        // as a change.
                        validationResult = validationResult.Concat(new[]
                        {
                            FluentExtensions.AsResult(
                                FluentExtensions.AsError(ValidationErrorCodes.CannotUpdateForeignPaymentForNonZeroCurrencyExchangeRate)
                                    .WithMessage(ValidationCodeExtension.ToMessage(ValidationErrorCodes.CannotUpdateForeignPaymentForNonZeroCurrencyExchangeRate,
                                        JSonPath.PathFor<SupplierPayment, Guid>(pe => pe.UID))).AndDetails("Foreign Payment - Exchange Rate")
                                    .WithSeverity(Severity.Error))
                        });
                    }
                }
                // Update ends here: lines are neither validated nor mapped on update.
                return validationResult.ToList();
            }

            // An insert with no lines gets only the common checks; the line checks, including the
            // non-zero total, are skipped.
            if (apiEntity.Lines.IsEmpty())
            {
                return validationResult.ToList();
            }

            // linked entity existence
            validationResult = validationResult.Concat(apiEntity.Lines.Maybe(t =>
                t.SelectMany((line, index) => ValidatePurchaseLink(billsMap, ordersMap, line, index))));

            // for update of a SubClassedBusinessEvent, ensure that the line's row ids represent the lines that exist on the business event within the mapped entity
            validationResult = validationResult.Concat(
                ValidateRowIdExistsOnLinesForCurrentEntity(apiEntity, huxleyAggregate));

            //confirm that the suppliers on supplier payment and the suppliers on purchases are all the same
            validationResult = validationResult.Concat(ConfirmSupplierForPaymentLines(context, apiEntity));

            // The total is checked across all lines, so no single line is required to be non-zero
            // by this check.
            validationResult = validationResult.Concat(NonZeroTotalAmountApplied(apiEntity, isLocalPayment, JSonPath.PathFor<SupplierPayment, IEnumerable<SupplierPaymentLine>>(pe => pe.Lines)));

            if (isLocalPayment)
            {
                validationResult = validationResult.Concat(ValidateLocalPayment(apiEntity, billsMap, ordersMap, isInsert));
            }
            else
            {
                // This is a foreign payment, ensure company file must be a MultiCurrency file first
                if (apiCompanyFile.IsMultiCurrencyFile)
                {
                    // A foreign payment reaches here only on a multi-currency file, since the
                    // single-currency case returned at the start.
                    validationResult = validationResult.Concat(ValidateForeignPayment(apiEntity, foreignCurrencyOfPayment, billsMap, ordersMap, isInsert));
                }

            }

            // Per-line checks from ValidationHelper run last, after the link, supplier and
            // currency checks.
            validationResult = validationResult.Concat(apiEntity.Lines.Maybe(t =>
                t.SelectMany(ValidationHelper.ValidateLine)));

            return validationResult.ToList();
        }

        /// <summary>
        /// Combines two row-id checks: each request line's RowId against the aggregate's existing
        /// lines, then duplicates among the request lines themselves. The ?? supplies an empty
        /// sequence when Maybe yields null for missing Lines.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateRowIdExistsOnLinesForCurrentEntity(
            SupplierPayment apiEntity, Huxley.API.Entities.IPayBillEvent huxleyAggregate)
        {
            return Enumerable.Empty<ValidationResult>()
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany(line =>
                            HuxleyMappingValidator.ValidateNonDuplicateRowIds(huxleyAggregate.Lines as PayBillEventLineColl, line.RowId,
                                R<SupplierPayment>.N(r => r.Lines, 0))))
                        ??
                        Enumerable.Empty<ValidationResult>())
                .Concat(HuxleyMappingValidator.ValidateNonDuplicateRowIds(apiEntity.Lines,
                    JSonPath.PathFor<SupplierPayment, IEnumerable<SupplierPaymentLine>>(r => r.Lines)));
        }

        /// <summary>
        /// Sums AmountApplied for a local payment, or AmountAppliedForeign with missing values as 0
        /// for a foreign one, and flags only an exact zero total. For example, foreign lines of 40
        /// and -40 sum to 0 and fail, while 40 and -10 pass with 30.
        /// </summary>
        private static IEnumerable<ValidationResult> NonZeroTotalAmountApplied(SupplierPayment cs, bool isLocal, string fullPath)
        {
            var total = (isLocal ? cs.Maybe(t => t.Lines)?.Sum(line => line.AmountApplied) ?? 0 : cs.Maybe(t => t.Lines)?.Sum(line => line.AmountAppliedForeign ?? 0) ?? 0);
            if (total == 0)
            {
                yield return FluentExtensions.AsResult(FluentExtensions.AsError(ValidationErrorCodes.ZeroOrNegativeNumberError)
                    .WithMessage("Amount Applied " + (isLocal ? "" : "Foreign ") + "must be a non-zero number")
                    .AndDetails(fullPath)
                    .WithSeverity(Severity.Error));
            }
        }

        /// <summary>
        /// Looks up supplier details for every line's purchase UID, without removing duplicates. A
        /// line is flagged only when both the UID and the DisplayID differ from the payment's
        /// supplier, so matching either one passes. The reported index i is the position in the
        /// returned array.
        /// </summary>
        private static IEnumerable<ValidationResult> ConfirmSupplierForPaymentLines(SupplierPaymentDataContext context, SupplierPayment payment)
        {
            var output = new List<ValidationResult>();
            var linkInfo = context.GetPaymentLinesSupplierUIDs(
                payment.Lines.Select(l => l.Purchase.UID).ToArray());
            for (var i = 0; i < linkInfo.Length; i++)
            {
                if (linkInfo[i].Item1 != payment.Supplier.UID &&
                    linkInfo[i].Item2 != payment.Supplier.DisplayID)
                {
                    output.Add(FluentExtensions.AsResult(FluentExtensions.AsError(ValidationErrorCodes.PaymentCardMismatchWithLineCard)
                        .WithMessage("Supplier on Payment line does not match Supplier on Purchase").AndDetails($"Lines[{i}].Purchase.UID")
                        .WithSeverity(Severity.Error)));
                }
            }
            return output;
        }

        protected override Guid? GetUidFromAggregate(IPayBillEvent huxleyAggregate)
        {
            return huxleyAggregate.Maybe(b => (Guid?)b.UID);
        }

        /// <summary>
        /// Called only on insert after validation has passed. The order of steps is card id, payee
        /// address, statement text, then lines.
        /// </summary>
        private void MapOnInsertOnly(ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity, IPayBillEvent huxleyAggregate, int? accountId)
        {
            var card = _data.Supplier();

            huxleyAggregate.CardId = card.CardRecordId;

            // Set the Payee Address
            MapPayeeAddress(apiEntity, huxleyAggregate, card);

            var payBillService = apiCompanyFile.CreateService<IPayBillEventService>();
            
            MapElectronicPaymentDetails(apiCompanyFile, apiEntity, huxleyAggregate, accountId, card, payBillService);

            MapLines(apiCompanyFile, apiEntity, huxleyAggregate, payBillService);

        }

        /// <summary>
        /// Lines sharing a purchase UID collapse into one aggregate line with summed amounts; for
        /// example, 30 and 20 against the same bill become one line of 50. A group's type comes
        /// from its first line, and types other than Purchase and PurchaseOrder add nothing.
        /// </summary>
        private void MapLines(ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity, IPayBillEvent huxleyAggregate, IPayBillEventService payBillService)
        {
            if (apiEntity.Lines == null || !apiEntity.Lines.Any())
            {
                return;
            }

            var grp = apiEntity.Lines.GroupBy(invoice => invoice.Purchase.UID).ToList();

            var lines = new List<IPayBillEventLineBase>();

            // Every mapped line is posted against the trade creditors account, which is fetched
            // once for all groups.
            var tradeCreditorAccountId = CommandContext.DefaultAccountHelper.GetTradeCreditorsAccountId(apiCompanyFile);

            grp.ForEach(grouped =>
            {
                switch (grouped.First().Type)
                {
                    case SupplierPaymentLineType.Purchase:
                        lines.Add(PayBillToPurchaseEventLine(payBillService, tradeCreditorAccountId, grouped, _data.GetBusinessEventDtos()));
                        break;
                    case SupplierPaymentLineType.PurchaseOrder:
                        lines.Add(PayBillToPurchaseOrderLine(payBillService, tradeCreditorAccountId, grouped, _data.GetPurchaseOrderDtos()));
                        break;
                }
            });

            // Lines are attached to the aggregate only after every group has been built.
            lines.ForEach(huxleyAggregate.Lines.Add);
        }

        /// <summary>
        /// Missing AmountAppliedForeign values count as 0, so a local payment's lines get an
        /// AmountForeign of 0. The bill's record id comes from the DependentData lookup keyed by
        /// the group's purchase UID.
        /// </summary>
        static IPayBillToPurchaseEventLine PayBillToPurchaseEventLine(IPayBillEventService payBillService, int? tradeCreditorAccountId, IGrouping<Guid, SupplierPaymentLine> grouped, IDictionary<Guid, BusinessEventDto> keyMaps)
        {
            var line = payBillService.GetNewEventLine();
            
            line.AccountId = tradeCreditorAccountId;
            line.Amount.Value = grouped.Sum(i => i.AmountApplied);
            line.AmountForeign = grouped.Sum(i => i.AmountAppliedForeign ?? 0);

            line.PurchaseEventId = keyMaps[grouped.Key].RecordId;

            return line;
        }

        /// <summary>
        /// Same as PayBillToPurchaseEventLine, but builds an order line linked by PurchaseOrderId
        /// from the purchase-order lookup.
        /// </summary>
        static IPayBillToPurchaseOrderLine PayBillToPurchaseOrderLine(IPayBillEventService payBillService, int? tradeCreditorAccountId, IGrouping<Guid, SupplierPaymentLine> grouped, IDictionary<Guid, PurchaseOrderWithBalanceDto> keyMaps)
        {
            var line = payBillService.GetNewOrderLine();

            line.AccountId = tradeCreditorAccountId;
            line.Amount.Value = grouped.Sum(i => i.AmountApplied);
            line.AmountForeign = grouped.Sum(i => i.AmountAppliedForeign ?? 0);

            line.PurchaseOrderId = keyMaps[grouped.Key].RecordId;

            return line;
        }

        /// <summary>
        /// Fills Text01 in every region, and Text02 and Text03 only for New Zealand files. For
        /// Text01, the request value goes through GetValueOrDefaultOrBlank with a fallback that
        /// tries, in order: the card's StatementParticulars; for Australia with a resolved account,
        /// the auto statement text plus that account's next event id; otherwise null.
        /// </summary>
        static void MapElectronicPaymentDetails(ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity, IPayBillEvent huxleyAggregate, int? accountId,
            CardDetailsDto card, IPayBillEventService payBillService)
        {
            var complianceRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile);

            huxleyAggregate.Text01 = apiEntity.StatementParticulars.GetValueOrDefaultOrBlank(() =>
            {
                if (!string.IsNullOrEmpty(card.StatementParticulars))
                {
                    return card.StatementParticulars;
                }

                if (complianceRegion == ComplianceRegion.Australia && accountId.HasValue)
                {
                    return Languages.SpendMoney_AutoStatementText + " " + payBillService.GetNextEventId(accountId.Value);
                }

                return null;
            });

            // In other regions Text02 and Text03 are not assigned here.
            if (complianceRegion == ComplianceRegion.NewZealand)
            {
                huxleyAggregate.Text02 = apiEntity.StatementCode.GetValueOrDefaultOrBlank(() => card.StatementCode);
                huxleyAggregate.Text03 = apiEntity.StatementReference.GetValueOrDefaultOrBlank(() => card.StatementReference);
            }
        }

        /// <summary>
        /// The fallback joins the card's formatted name and first address line with a line break,
        /// skipping a null name, and gives null when both are null. Name "Supplier A" with address
        /// "1 Main St" gives two lines. A null name gives just "1 Main St", and a name with no
        /// address leaves a trailing line break.
        /// </summary>
        static void MapPayeeAddress(SupplierPayment apiEntity, IPayBillEvent huxleyAggregate,
            CardDetailsDto card)
        {
            huxleyAggregate.Address = apiEntity.PayeeAddress.GetValueOrDefaultOrBlank(() =>
            {
                if ((card.CardFormattedName == null) && (card.FormattedAddress1 == null))
                {
                    return null;
                }

                var sb = new StringBuilder();
                card.CardFormattedName.Do(t => { sb.AppendLine(t); });
                sb.Append(card.FormattedAddress1);

                return sb.ToString();
            });
        }

        /// <summary>
        /// Resolves the account the payment is drawn from and returns the first problem found, or
        /// null. BankAccount requires an Account link that resolves. ElectronicPaymentsAccount uses
        /// the file's electronic payments account, and any Account link given must resolve to that
        /// same id. Other PayFrom values leave accountId null with no error.
        /// </summary>
        private ValidationResult GetAndValidateAccountId(ApiCompanyFile apiCompanyFile, SupplierPayment apiEntity, out int? accountId)
        {
            accountId = null;

            switch (apiEntity.PayFrom)
            {
                case PayFrom.BankAccount:
                    if (apiEntity.Account == null)
                    {
                        return FluentExtensions.AsResult(FluentExtensions.AndDetails(FluentExtensions
                                .AsError(ValidationErrorCodes.BankAccountRequired).WithSeverity(Severity.Error),
                            JSonPath.PathFor<SupplierPayment, AccountLink>(s => s.Account)));
                    }

                    accountId = CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.Account.UID);
                    if (accountId == null)
                    {
                        return FluentExtensions.AsResult(FluentExtensions.AndDetails(FluentExtensions
                                .AsError(ValidationErrorCodes.AccountNotFound).WithSeverity(Severity.Error),
                            JSonPath.PathFor<SupplierPayment, AccountLink>(s => s.Account)));
                    }

                    break;

                case PayFrom.ElectronicPaymentsAccount:

                    accountId = CommandContext.DefaultAccountHelper.GetElectronicPaymentsAccountId(apiCompanyFile);
                    if (accountId == null)
                    {
                        return FluentExtensions.AsResult(
                            FluentExtensions.AndDetails(
                                FluentExtensions.AsError(ValidationErrorCodes.ElectronicPaymentsAccountRequired)
                                    .WithSeverity(
                                        Severity.Error)
                                , JSonPath.PathFor<SupplierPayment, AccountLink>(s => s.Account)));
                    }

                    if (apiEntity.Account != null)
                    {
                        var specifiedAccount = CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.Account.UID);

                        // A link that fails to resolve gives null and so also fails this
                        // comparison; accountId still holds the electronic payments id when this
                        // error is returned.
                        if (accountId != specifiedAccount)
                        {
                            return
                                FluentExtensions.AsResult(
                                    FluentExtensions.AndDetails(
                                        FluentExtensions.AsError(
                                            ValidationErrorCodes.AccountMustBePayFromForElectronicPayment).WithSeverity(
                                            Severity.Error)
                                        , JSonPath.PathFor<SupplierPayment, AccountLink>(s => s.Account)));
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Converts selected Huxley validation codes into API results pointing at the related
        /// request field. A date outside the current financial year becomes only a Warning, while
        /// the others are errors. Unlisted codes go to the base class.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, SupplierPayment entity)
        {
            switch (result.Code)
            {
                case ValidationCodes.EmployeePaycheck_DateIsNotWithinPeriodEndingDateRange:
                    return FluentExtensions.AsResult(FluentExtensions.AndDetails(
                        FluentExtensions.AsError(ValidationErrorCodes.PaymentDateNotWithinCurrentFinancialYear),
                        JSonPath.PathFor<SupplierPayment, DateTime>(s => s.Date))
                            .WithSeverity(Severity.Warning));
                case ValidationCodes.EmployeePaycheck_PaycheckDateCannotBeSetIntoFuture:
                    return FluentExtensions.AsResult(FluentExtensions.AndDetails(
                        FluentExtensions.AsError(ValidationErrorCodes.PaymentDateInTheDistantFuture)
                        , JSonPath.PathFor<SupplierPayment, DateTime>(s => s.Date))
                            .WithSeverity(Severity.Error));
                case ValidationCodes.BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard:
                    return new ValidationResult(
                        ValidationErrorCodes.PaymentCardMismatchWithLineCard,
                        JSonPath.PathFor<SupplierPayment, Guid>(sm => sm.Supplier.UID), Severity.Error,
                        "Supplier on payment must match on Order/Bill");
                case ValidationCodes.PayBillEvent_AllApplicationsMustBeInTheSameCurrencyAsTheEventIfPayBillEventIsNotForTheCompanyFileCurrency:
                    return new ValidationResult(ValidationErrorCodes.CannotCreateOrUpdateForeignPaymentIfDifferentCurrency,
                            JSonPath.PathFor<SupplierPayment, string>(sm => sm.ForeignCurrency.Code), Severity.Error);
                default:
                    return base.TranslateHuxleyValidation(result, entity);
            }
        }

        /// <summary>
        /// A null link or an empty UID means no foreign currency. Otherwise the currency is looked
        /// up by UID even if it is the local one, and IsLocalPayment decides.
        /// </summary>
        private CurrencyDto LoadForeignCurrencyDetails(SupplierPaymentDataContext context, CurrencyLink currencyLink)
        {
            if (currencyLink == null || currencyLink.UID == Guid.Empty)
            {
                return null; //source of truth is there is no local assignment
            }

            //when doing foreign/local you will have the ForeignCurrencyCode/uid which should match the local code
            // if not a validation exception will be raised.
            return context.GetCurrencyByUid(currencyLink.UID);
        }

        /// <summary>
        /// A payment is local when it has no foreign currency or that currency's code equals the
        /// company file's; for example, an AUD file paying with a currency link to AUD is local.
        /// localCurrencyOfCompanyFile is dereferenced whenever foreignCurrency is set.
        /// </summary>
        private bool IsLocalPayment(CurrencyDto localCurrencyOfCompanyFile, CurrencyDto foreignCurrency)
        {
            return foreignCurrency == null || localCurrencyOfCompanyFile.Code == foreignCurrency.Code;
        }
    }
}
