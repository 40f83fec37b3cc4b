/*
 * Records a supplier payment against bills and purchase orders, with optional per-purchase
 * discounts and a finance charge, by turning the API request into a pay-bill container and saving
 * it through the container service. ExecuteInternal first builds a DependentData holder of
 * lookups: the supplier card, the paying account, and the bill and purchase order balances. The
 * validators and the mapping methods both read these lookups through the _data field. All
 * validators are concatenated and run together, and any result aborts the call with one
 * ValidationException before anything is mapped. Mapping fills a new pay-bill event with header
 * fields, statement text and one line per referenced purchase, then attaches discount totals and
 * finance-charge details to the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using BillBalanceWithCard = VALNEVIK.AccountRight.API.Adapter.Version2.Services.BillBalanceWithCard;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    /// <summary>
    /// Holds per-request state in _data between ExecuteInternal and the private validators and
    /// mappers, so each call works against the lookups built for the request it was given.
    /// </summary>
    public class SupplierPaymentRecordWithDiscountsAndFeesOperationHelper : MultiCurrencyOperationHelperBase<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>
    {
        /// <summary>
        /// Huxley validation code that TranslateHuxleyValidation turns into the discount
        /// linked-account error; every other code goes to the base translation.
        /// </summary>
        private const int HuxleyLinkedAccountForDiscountNotSetCode = 4597;

        /// <summary>
        /// Supplies the surrogate-key, default-account and supplier-payment helpers used by
        /// validation, mapping and DependentData.
        /// </summary>
        private readonly ICommandContext _commandContext;
        /// <summary>
        /// Replaced at the start of every ExecuteInternal call; it must be assigned before
        /// Validate, since the line, partial-payment and account validators all read it.
        /// </summary>
        private DependentData _data;

        public SupplierPaymentRecordWithDiscountsAndFeesOperationHelper(ICommandContext commandContext, IMultiCurrencyHelper multiCurrencyHelper) : base(multiCurrencyHelper, true)
        {
            _commandContext = commandContext;
        }

        /// <summary>
        /// Runs five steps in order: detect a foreign payment, build the lookups, validate, map,
        /// save. The response carries the saved pay bill's identity UID and echoes the request URI.
        /// </summary>
        public override SupplierPaymentRecordWithDiscountsAndFeesResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees request)
        {
            var isForeignPayment = MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(apiCompanyFile, request);

            // The foreign flag is passed into DependentData so the bill and purchase order balance
            // lookups are made in the matching currency mode.
            _data = new DependentData(_commandContext, apiCompanyFile, request, isForeignPayment);

            // Throws ValidationException on any problem, so mapping and saving never see an
            // invalid request.
            Validate(apiCompanyFile, request);

            var container = MapPayBillContainer(apiCompanyFile, request);
            var containerService = apiCompanyFile.CreateService<IPayBillContainerService>();
            // Update's result is cast to IPayBillContainer to reach the stored PayBill and read
            // its UID; the save runs inside the base DoHuxleyCall.
            return DoHuxleyCall(() => new SupplierPaymentRecordWithDiscountsAndFeesResponse
                                          {
                                              UID = ((IPayBillContainer)containerService.Update(container)).PayBill.IdentityUID(),
                                              URI = request.URI
                                          });
        }

        /// <summary>
        /// Returns a lazily built sequence; its Where/Select chains only run when Validate calls
        /// ToList on the combined results.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLines(SupplierPaymentRecordWithDiscountsAndFees request, bool isForeignPayment, CurrencyDto foreignCurrencyOfPayment)
        {
            var results = Enumerable.Empty<ValidationResult>();

            // If we can't find our bills just exit
            if (request.Lines == null || _data.GetBillBalances() == null)
            {
                return results;
            }

            // Each line whose Type is neither Bill nor PurchaseOrder yields one error, because
            // MapLines can only build event lines for those two types.
            results = results.Concat(request.Lines.Where(line => line.Type != SupplierPaymentLineType.PurchaseOrder && line.Type != SupplierPaymentLineType.Bill)
                             .Select((line, index) => new ValidationResult(
                                     ValidationErrorCodes.LineAmountOrderAddressValidation,
                                     JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, IEnumerable<SupplierPaymentRecordWithDiscountsAndFeesLine>>(sale => sale.Lines, index),
                                     $"Only 1 line per bill or 1 line per purchase order can be in a supplier payment")));

            if (isForeignPayment)
            {
                // In a foreign payment every line must carry AmountAppliedForeign; the foreign
                // sums used for partial-payment checks, discounts and event lines depend on it.
                results = results.Concat(request.Lines.Where(line => !line.AmountAppliedForeign.HasValue)
                                          .Select((line, index) => new ValidationResult(
                                              ValidationErrorCodes.InvalidForeignAmountPaid,
                                              JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, IEnumerable<SupplierPaymentRecordWithDiscountsAndFeesLine>>(sale => sale.Lines, index),
                                              $"Line[{index}] must have a foreign amount")));
            }

            // The local amount on every line is checked by the shared positive non-zero helper
            // with the line's index and the InvalidAmountPaid code.
            results = results.Concat(request.Lines.Maybe(lines => lines.SelectMany((line, index) => ValidationHelpers.ValidatePositiveNonZeroLineAmount(line,
                                                                                                                     index,
                                                                                                                     line.AmountApplied,
                                                                                                                     MappingHelpers.PayLinePropertyExpression,
                                                                                                                     ValidationErrorCodes.InvalidAmountPaid,
                                                                                                                     "Purchase Register cash line"))));
            // The same check runs on the nullable foreign amount with the InvalidForeignAmountPaid
            // code, whether or not the payment is foreign.
            results = results.Concat(request.Lines.Maybe(lines => lines.SelectMany((line, index) => ValidationHelpers.ValidateForeignPositiveNonZeroLineAmount(line,
                                                                                                                            index,
                                                                                                                            line.AmountAppliedForeign,
                                                                                                                            MappingHelpers.PayLinePropertyExpression,
                                                                                                                            ValidationErrorCodes.InvalidForeignAmountPaid,
                                                                                                                            "Purchase Register cash line"))));
            return results;
        }

        /// <summary>
        /// Iterator method, so it only runs when Validate enumerates the combined list; it yields
        /// at most one NoPurchasesSupplied error, for a null or empty Lines list.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateAtLeastOnePurchaseLine(SupplierPaymentRecordWithDiscountsAndFees request)
        {
            if (request.Lines == null || !request.Lines.Any())
            {
                yield return new ValidationResult(
                    ValidationErrorCodes.NoPurchasesSupplied,
                    JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, IEnumerable<SupplierPaymentRecordWithDiscountsAndFeesLine>>(s => s.Lines),
                    Severity.Error);
            }
        }

        /// <summary>
        /// Gathers every validator's results into one list, so the caller receives all problems in
        /// a single ValidationException rather than only the first.
        /// </summary>
        private void Validate(ApiCompanyFile apiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees request)
        {
            // Recomputed here from the same inputs as in ExecuteInternal, giving the line and
            // partial-payment checks the same foreign flag.
            var isForeignPayment = MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(apiCompanyFile, request);
            var foreignCurrencyOfPayment = MultiCurrencyHelper.GetCurrencyDetailsByCurrencyLink(apiCompanyFile, request.ForeignCurrency);

            // The supplier card is looked up by UID or DisplayID under Maybe; its CardRecordId
            // feeds ContactValidator's existence check for the supplier.
            var supplierId = request.Supplier.Maybe(s => _commandContext.SurrogateKeyHelper.GetCardDetails(apiCompanyFile, s.UID, s.DisplayID, CardType.Supplier));

            // ToList forces the iterator-based validators to run here, before the decision to
            // throw.
            var validationResults = ValidateAtLeastOnePurchaseLine(request)
                                    .Concat(ContactValidator.ValidateNonNullCardExists(request.Supplier, g => supplierId.Maybe(a => (int?)a.CardRecordId), r => r.Supplier.UID))
                                    .Concat(ValidateAccountId(apiCompanyFile, request))
                                    .Concat(ValidateLines(request, isForeignPayment, foreignCurrencyOfPayment))
                                    .Concat(ValidatePartialPayments(request, isForeignPayment))
                                    .Concat(ValidateUnsupportedFields(request))
                                    .ToList();

            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }
        }

        private IEnumerable<ValidationResult> ValidateUnsupportedFields(SupplierPaymentRecordWithDiscountsAndFees request)
        {
            // MapPayBillContainer only maps the local FinanceCharge, so a non-zero foreign finance
            // charge is rejected; a null value counts as zero.
            if (request.FinanceChargeForeign.GetValueOrDefault() != 0)
            {
                yield return new ValidationResult(
                    ValidationErrorCodes.ForeignFinanceChargeNotSupported,
                    JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, decimal?>(s => s.FinanceChargeForeign),
                    Severity.Error,
                    "Foreign Finance Charge is not supported");
            }
        }

        /// <summary>
        /// Chooses the local or foreign rules from isForeignPayment and yields bill results before
        /// purchase-order results. A null or empty Lines list yields nothing;
        /// ValidateAtLeastOnePurchaseLine reports that case.
        /// </summary>
        private IEnumerable<ValidationResult> ValidatePartialPayments(SupplierPaymentRecordWithDiscountsAndFees request, bool isForeignPayment)
        {
            if (request.Lines != null && request.Lines.Any())
            {
                var results = isForeignPayment
                                  ? ValidateForeignBillPartialPayments(request)
                                  : ValidateLocalBillPartialPayments(request);

                foreach (var validationResult in results)
                {
                    yield return validationResult;
                }

                results = isForeignPayment
                              ? ValidateForeignPurchaseOrderPartialPayments(request)
                              : ValidateLocalPurchaseOrderPartialPayments(request);

                foreach (var validationResult in results)
                {
                    yield return validationResult;
                }
            }
        }

        /// <summary>
        /// A discount is only accepted when the payment settles the bill. Bill lines are grouped
        /// per purchase UID, and a group with a non-zero discount total whose summed amount plus
        /// discount is below BalanceDue counts as a partial payment. Example: with BalanceDue 100,
        /// lines of 50 and 30 with a discount of 10 total 90, which is below 100, so they fail; 60
        /// and 30 with 10 reach 100 and pass.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLocalBillPartialPayments(SupplierPaymentRecordWithDiscountsAndFees request)
        {
            var purchasesInPaymentReconciled = request.Lines.Where(i => i.Type == SupplierPaymentLineType.Bill)
                                                      .GroupBy(invoice => invoice.Purchase.UID)
                                                      .ToList();

            foreach (var g in purchasesInPaymentReconciled)
            {
                // Bills the balance lookup did not return are skipped here, so they get no
                // partial-payment error.
                if (_data.GetBillBalances().TryGetValue(g.Key, out var billBalance))
                {
                    if (g.Sum(i => i.DiscountApplied) != 0)
                    {
                        if (g.Sum(i => i.AmountApplied + i.DiscountApplied) < billBalance.BalanceDue)
                        {
                            // Returns at the first offending bill, so only that bill's lines are
                            // reported. The index in each message is the line's position in the
                            // full request.Lines list, because SelectMany runs over all lines.
                            return request.Lines.Maybe(t => t.SelectMany((line, index) =>
                            {
                                var validationResults = Enumerable.Empty<ValidationResult>();

                                if (line.Type == SupplierPaymentLineType.Bill && line.Purchase.UID == g.Key)
                                {
                                    validationResults = validationResults.Concat(new []
                                                                           {
                                                                               new ValidationResult(Error.CreateError(
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.AsInt(),
                                                                                   null,
                                                                                   "Supplier Payment discounts are not supported on partial payments",
                                                                                   $"Line[{index}] is a partial payment",
                                                                                   Severity.Error,
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.ToString(),
                                                                                   "400"))
                                                                           });
                                }

                                return validationResults;
                            }));
                        }
                    }
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Foreign counterpart of ValidateLocalBillPartialPayments, summing the foreign amount and
        /// discount against BalanceDue from the balances fetched in foreign mode.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateForeignBillPartialPayments(SupplierPaymentRecordWithDiscountsAndFees request)
        {
            var purchasesInPaymentReconciled = request.Lines.Where(i => i.Type == SupplierPaymentLineType.Bill)
                                                      .GroupBy(invoice => invoice.Purchase.UID)
                                                      .ToList();

            foreach (var g in purchasesInPaymentReconciled)
            {
                if (_data.GetBillBalances().TryGetValue(g.Key, out var billBalance))
                {
                    // Sum over nullable decimals skips nulls and gives 0 when every value is null,
                    // so lines without a foreign discount add nothing.
                    if (g.Sum(i => i.DiscountAppliedForeign) != 0)
                    {
                        // Lifted addition yields null when either the foreign amount or the
                        // foreign discount of a line is null, and Sum then skips that line
                        // entirely, amount included.
                        if (g.Sum(i => i.AmountAppliedForeign + i.DiscountAppliedForeign) < billBalance.BalanceDue)
                        {
                            return request.Lines.Maybe(t => t.SelectMany((line, index) =>
                            {
                                var validationResults = Enumerable.Empty<ValidationResult>();

                                if (line.Type == SupplierPaymentLineType.Bill && line.Purchase.UID == g.Key)
                                {
                                    validationResults = validationResults.Concat(new[]
                                    {
                                                                               new ValidationResult(Error.CreateError(
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.AsInt(),
                                                                                   null,
                                                                                   "Supplier Payment discounts are not supported on partial payments",
                                                                                   $"Line[{index}] is a partial payment",
                                                                                   Severity.Error,
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.ToString(),
                                                                                   "400"))
                                    });
                                }

                                return validationResults;
                            }));
                        }
                    }
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Same partial-payment rule as for bills, applied to PurchaseOrder lines grouped per UID
        /// and compared with the purchase order's BalanceDue.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLocalPurchaseOrderPartialPayments(SupplierPaymentRecordWithDiscountsAndFees request)
        {
            var purchaseOrdersInPaymentReconciled = request.Lines.Where(i => i.Type == SupplierPaymentLineType.PurchaseOrder)
                                                      .GroupBy(invoice => invoice.Purchase.UID)
                                                      .ToList();

            foreach (var g in purchaseOrdersInPaymentReconciled)
            {
                // Purchase orders missing from the balance lookup are skipped, and the method
                // returns at the first offending order.
                if (_data.GetPurchaseOrderBalances().TryGetValue(g.Key, out var purchaseOrderBalance))
                {
                    if (g.Sum(i => i.DiscountApplied) != 0)
                    {
                        if (g.Sum(i => i.AmountApplied + i.DiscountApplied) < purchaseOrderBalance.BalanceDue)
                        {
                            return request.Lines.Maybe(t => t.SelectMany((line, index) =>
                            {
                                var validationResults = Enumerable.Empty<ValidationResult>();

                                if (line.Type == SupplierPaymentLineType.PurchaseOrder && line.Purchase.UID == g.Key)
                                {
                                    validationResults = validationResults.Concat(new[]
                                                                           {
                                                                               new ValidationResult(Error.CreateError(
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.AsInt(),
                                                                                   null,
                                                                                   "Supplier Payment discounts are not supported on partial payments",
                                                                                   $"Line[{index}] is a partial payment",
                                                                                   Severity.Error,
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.ToString(),
                                                                                   "400"))
                                    });
                                }

                                return validationResults;
                            }));
                        }
                    }
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Foreign purchase-order variant: nullable foreign sums, with nulls skipped, are compared
        /// with BalanceDue from the balances fetched in foreign mode.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateForeignPurchaseOrderPartialPayments(SupplierPaymentRecordWithDiscountsAndFees request)
        {
            var purchaseOrdersInPaymentReconciled = request.Lines.Where(i => i.Type == SupplierPaymentLineType.PurchaseOrder)
                                                      .GroupBy(invoice => invoice.Purchase.UID)
                                                      .ToList();

            foreach (var g in purchaseOrdersInPaymentReconciled)
            {
                if (_data.GetPurchaseOrderBalances().TryGetValue(g.Key, out var purchaseOrderBalance))
                {
                    if (g.Sum(i => i.DiscountAppliedForeign) != 0)
                    {
                        if (g.Sum(i => i.AmountAppliedForeign + i.DiscountAppliedForeign) < purchaseOrderBalance.BalanceDue)
                        {
                            return request.Lines.Maybe(t => t.SelectMany((line, index) =>
                            {
                                var validationResults = Enumerable.Empty<ValidationResult>();

                                if (line.Type == SupplierPaymentLineType.PurchaseOrder && line.Purchase.UID == g.Key)
                                {
                                    validationResults = validationResults.Concat(new[]
                                    {
                                                                               new ValidationResult(Error.CreateError(
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.AsInt(),
                                                                                   null,
                                                                                   "Supplier Payment discounts are not supported on partial payments",
                                                                                   $"Line[{index}] is a partial payment",
                                                                                   Severity.Error,
                                                                                   ValidationErrorCodes.DiscountOnPartialPaymentNotSupported.ToString(),
                                                                                   "400"))
                                    });
                                }

                                return validationResults;
                            }));
                        }
                    }
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Checks the paying account against the rules for the chosen PayFrom, using the account id
        /// resolved by DependentData. PayFrom values other than the two handled here produce no
        /// result.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateAccountId(ApiCompanyFile apiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees apiEntity)
        {
            var accountId = _data.GetAccountId();
            switch (apiEntity.PayFrom)
            {
                case PayFrom.ElectronicPayments:
                    // For electronic payments the id comes from the company's linked
                    // electronic-payments account, so a null id means that link is not set.
                    if (!accountId.HasValue)
                    {
                        yield return new ValidationResult(
                            ValidationErrorCodes.LinkedAccountForElectronicPaymentsNotSet,
                            JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, IEnumerable<SupplierPaymentRecordWithDiscountsAndFeesLine>>(s => s.Lines),
                            Severity.Error,
                            "Linked Account for Electronic Payments is not set");
                    }
                    else
                    {
                        // An explicit Account is optional here, but when one is given it must
                        // resolve to the same id as the linked electronic-payments account.
                        if (apiEntity.Account != null)
                        {
                            if (accountId != _commandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.Account.UID))
                            {
                                yield return new ValidationResult(
                                    ValidationErrorCodes.AccountDoesNotExist,
                                    JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, PayFrom>(s => s.PayFrom),
                                    Severity.Error);
                            }
                        }
                    }

                    break;
                case PayFrom.Account:
                    // Paying from an account requires the Account link; without it there is
                    // nothing to resolve, so the method stops after this error.
                    if (apiEntity.Account == null)
                    {
                        yield return new ValidationResult(ValidationErrorCodes.MissingMandatoryField,
                                                          JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, AccountLink>(s => s.Account),
                                                          Severity.Error);
                        yield break;
                    }

                    // The Account was supplied but its UID did not resolve to an account id.
                    if (!accountId.HasValue)
                    {
                        yield return new ValidationResult(ValidationErrorCodes.AccountInvalid,
                                                          JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, AccountLink>(s => s.Account),
                                                          Severity.Error);
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds the container in the order the later steps need. The header and paymentNumber
        /// come first, because electronic details and the finance-charge memo use that number.
        /// Lines follow, then the discount list and finance charge are attached to the container.
        /// </summary>
        private IPayBillContainer MapPayBillContainer(ApiCompanyFile apiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees apiEntity)
        {
            var payBillService = apiCompanyFile.CreateService<IPayBillEventService>();
            var supplier = _data.Supplier();
            // Validation reports a missing account for both handled PayFrom cases, so the 0 from
            // GetValueOrDefault is only reached for other PayFrom values.
            var accountId = _data.GetAccountId().GetValueOrDefault();

            var huxleyAggregate = payBillService.GetNewItem();

            // Copies the request's currency details onto the new event before any amounts are
            // mapped.
            MultiCurrencyHelper.HydrateForeignCurrencyDetails(apiCompanyFile, huxleyAggregate, apiEntity);

            var isForeignPayment = MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEntity);

            // The supplied number is trimmed and passed through NullIfWhiteSpace. When that result
            // or PaymentNumber itself is null, the next event id for the paying account is fetched
            // instead.
            var paymentNumber = apiEntity.PaymentNumber.Maybe(a => Extensions.NullIfWhiteSpace(a.Trim())) ?? payBillService.GetNextEventId(accountId);

            huxleyAggregate.CardId = supplier.CardRecordId;
            huxleyAggregate.EventId = paymentNumber;
            huxleyAggregate.DateOccurred = apiEntity.Date;
            // Without a memo the default reads "Payment; " followed by the supplier's formatted
            // name.
            huxleyAggregate.Memo = apiEntity.Memo ?? "Payment; " + supplier.CardFormattedName;
            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus;
            huxleyAggregate.AccountId = accountId;
            huxleyAggregate.Address = GetPayeeAddress(apiEntity);

            // Fills the statement text fields. AUS files can get auto text that includes
            // paymentNumber, which is why the number is resolved first.
            MapElectronicPaymentDetails(apiCompanyFile, apiEntity, huxleyAggregate, paymentNumber);

            MapLines(apiCompanyFile, apiEntity, huxleyAggregate, payBillService);

            var container = new PayBillContainer { PayBill = huxleyAggregate };

            // Discount totals are keyed by bill id or purchase order record id; an empty result
            // leaves all discount settings on the container unset.
            var purchaseDiscountMaps = GetDiscountLines(apiEntity, isForeignPayment);

            if (purchaseDiscountMaps.Any())
            {
                container.DiscountList = purchaseDiscountMaps;
                // Discounts are flagged as created by the PIR screen, while the payment itself is
                // flagged as created by PayBill.
                container.DiscountCreatedByScreen = new KeyValuePair<string, PropertyObject>(EventPropertyKeys.CreatedByScreen,
                                                                                             new PropertyObject((int)Huxley.API.DirtyFlagSet.DirtiedBy.PIR));
                container.CreatedByScreen = new KeyValuePair<string, PropertyObject>(EventPropertyKeys.CreatedByScreen,
                                                                                     new PropertyObject((int)Huxley.API.DirtyFlagSet.DirtiedBy.PayBill));
                container.IsTaxInclusiveOnScreen = new KeyValuePair<string, PropertyObject>(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                container.TransactionsAutoIncrement = Languages.Enum_Transactions_AutoIncrement;
                container.DateOccured = apiEntity.Date;
            }

            // Any non-zero local finance charge, positive or negative, makes the container carry a
            // finance-charge posting.
            if (apiEntity.FinanceCharge != 0)
            {
                var tradeCreditorOrCreditCardsAccount = _commandContext.DefaultAccountHelper.GetTradeCreditorsAccountId(apiCompanyFile);
                var lateChargesAccount = _commandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.LateChargesReceivable).GetValueOrDefault();

                // A late-charges account id of 0 or null counts as unset. This error is raised
                // during mapping, after Validate has passed, and carries the
                // LinkedAccountForElectronicPaymentsNotSet code with a late-charges message.
                if (lateChargesAccount == 0)
                {
                    throw new ValidationException(new[]
                                                  {
                                                      new ValidationResult(
                                                          ValidationErrorCodes.LinkedAccountForElectronicPaymentsNotSet,
                                                          JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, decimal>(s => s.FinanceCharge),
                                                          Severity.Error,
                                                          "Linked Account for Late Charges is not set")
                                                  });
                }

                // The finance charge credits the trade creditors account and debits the
                // late-charges account for the FinanceCharge amount. Its memo reads "Finance
                // Charge; name; payment number".
                container.isFinanceChargeRequired = true;
                container.DateOccured = apiEntity.Date;
                container.AccountId = tradeCreditorOrCreditCardsAccount;
                container.CardName = supplier.CardFormattedName;
                container.Memo = string.Format("Finance Charge; {0}; {1}", supplier.CardFormattedName, paymentNumber);
                container.LineAmount = apiEntity.FinanceCharge;
                container.LineAccountId = lateChargesAccount;
                container.CreatedByScreen = new KeyValuePair<string, PropertyObject>(EventPropertyKeys.CreatedByScreen, new PropertyObject((int)Huxley.API.DirtyFlagSet.DirtiedBy.PayBill));
                container.IsTaxInclusiveOnScreen =
                    new KeyValuePair<string, PropertyObject>(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));

                // The event's Lines are reached through the IBaseTransferEvent view so a plain
                // PayBillToPurchaseEventLine can be added alongside the lines from MapLines.
                var huxleyLines = ((IBaseTransferEvent<IPayBillEventLineBase>)huxleyAggregate).Lines;

                // Extra line for the charge on the trade creditors account, with PurchaseEventId 0
                // instead of a bill id.
                var huxleyLine = new PayBillToPurchaseEventLine
                                 {
                                     AccountId = tradeCreditorOrCreditCardsAccount,
                                     Amount = apiEntity.FinanceCharge,
                                     PurchaseEventId = 0
                                 };

                huxleyLines.Add(huxleyLine);
            }

            return container;
        }

        /// <summary>
        /// Merges bill and purchase-order discount totals into one dictionary keyed by record id,
        /// using foreign or local discounts according to the payment. Grouping per UID gives one
        /// entry per purchase.
        /// </summary>
        private Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> GetDiscountLines(SupplierPaymentRecordWithDiscountsAndFees apiEntity, bool isForeignPayment)
        {
            return (isForeignPayment
                        ? GetForeignBillDiscountLines(apiEntity).Concat(GetForeignOrderDiscountLines(apiEntity))
                        : GetLocalBillDiscountLines(apiEntity).Concat(GetLocalOrderDiscountLines(apiEntity))).ToDictionary(
                                                                                                             d => d.Item1,
                                                                                                             d => d.Item2);
        }

        private IEnumerable<Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>> GetLocalOrderDiscountLines(SupplierPaymentRecordWithDiscountsAndFees apiEntity)
        {
            // Only purchase orders whose summed local discount is above zero get an entry. The
            // indexer expects each such UID in the purchase order balances and throws
            // KeyNotFoundException otherwise.
            return apiEntity.Lines.Where(line => line.Type == SupplierPaymentLineType.PurchaseOrder)
                             .GroupBy(line => line.Purchase.UID)
                             .Where(lines => lines.Sum(i => i.DiscountApplied) > 0)
                             .Select(g => new Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>(_data.GetPurchaseOrderBalances()[g.Key].RecordId, new KeyValuePair<decimal, PurchaseRegisterType>(g.Sum(i => i.DiscountApplied), PurchaseRegisterType.PurchaseOrder)));
        }

        private IEnumerable<Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>> GetForeignOrderDiscountLines(SupplierPaymentRecordWithDiscountsAndFees apiEntity)
        {
            // Same as the local version but filters on the nullable foreign discount sum. The
            // stored total uses GetValueOrDefault, so null discounts count as 0.
            return apiEntity.Lines.Where(line => line.Type == SupplierPaymentLineType.PurchaseOrder)
                             .GroupBy(line => line.Purchase.UID)
                             .Where(lines =>
                             {
                                 var x = lines.Sum(i => i.DiscountAppliedForeign);
                                 return x > 0;
                             })
                             .Select(g => new Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>(_data.GetPurchaseOrderBalances()[g.Key].RecordId, new KeyValuePair<decimal, PurchaseRegisterType>(g.Sum(i => i.DiscountAppliedForeign.GetValueOrDefault()), PurchaseRegisterType.PurchaseOrder)));
        }

        private IEnumerable<Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>> GetLocalBillDiscountLines(SupplierPaymentRecordWithDiscountsAndFees apiEntity)
        {
            // Example: two lines on one bill with discounts 5 and 3 give a single entry of 8 under
            // the bill's BillId, tagged as a Bill. Groups totalling 0 or less are left out.
            return apiEntity.Lines.Where(line => line.Type == SupplierPaymentLineType.Bill)
                             .GroupBy(line => line.Purchase.UID)
                             .Where(lines => lines.Sum(i => i.DiscountApplied) > 0)
                             .Select(g => new Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>(_data.GetBillBalances()[g.Key].BillId, new KeyValuePair<decimal, PurchaseRegisterType>(g.Sum(i => i.DiscountApplied), PurchaseRegisterType.Bill)));
        }

        private IEnumerable<Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>> GetForeignBillDiscountLines(SupplierPaymentRecordWithDiscountsAndFees apiEntity)
        {
            // Foreign bill discounts are totalled the same way from DiscountAppliedForeign, with
            // nulls treated as 0 in the stored total.
            return apiEntity.Lines.Where(line => line.Type == SupplierPaymentLineType.Bill)
                             .GroupBy(line => line.Purchase.UID)
                             .Where(lines =>
                             {
                                 var x = lines.Sum(i => i.DiscountAppliedForeign);
                                 return x > 0;
                             })
                             .Select(g => new Tuple<int, KeyValuePair<decimal, PurchaseRegisterType>>(_data.GetBillBalances()[g.Key].BillId, new KeyValuePair<decimal, PurchaseRegisterType>(g.Sum(i => i.DiscountAppliedForeign.GetValueOrDefault()), PurchaseRegisterType.Bill)));
        }

        /// <summary>
        /// Groups every line by purchase UID, regardless of type, and builds one event line per
        /// group. The lines are collected first and only added to the event at the end.
        /// </summary>
        private void MapLines(ApiCompanyFile apiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees apiEntity, IPayBillEvent huxleyAggregate, IPayBillEventService payBillService)
        {
            var invoicesInPaymentReconciled = apiEntity.Lines.GroupBy(invoice => invoice.Purchase.UID).ToList();

            var lines = new List<IPayBillEventLineBase>();

            var tradeCreditorOrCreditCardsAccount = _commandContext.DefaultAccountHelper.GetTradeCreditorsAccountId(apiCompanyFile);

            invoicesInPaymentReconciled.ForEach(grouped =>
            {
                // The first line's Type decides the kind of event line for the whole group; other
                // types add nothing, and ValidateLines rejects them before this point.
                var @event = grouped.First();
                switch (@event.Type)
                {
                    case SupplierPaymentLineType.Bill:
                        lines.Add(PayBillToPurchaseEventLine(payBillService, tradeCreditorOrCreditCardsAccount, grouped, _data.GetBillBalances()));
                        break;
                    case SupplierPaymentLineType.PurchaseOrder:
                        lines.Add(PayBillToPurchaseOrderLine(payBillService, tradeCreditorOrCreditCardsAccount, grouped, _data.GetPurchaseOrderBalances()));
                        break;
                }
            });

            lines.ForEach(huxleyAggregate.Lines.Add);
        }

        /// <summary>
        /// Sums the group's local and foreign amounts into one line against the trade creditors
        /// account and links it to the bill's BillId. Example: lines of 40 and 60 on one bill
        /// become a single line of 100.
        /// </summary>
        private static IPayBillToPurchaseEventLine PayBillToPurchaseEventLine(IPayBillEventService payBillService, int? tradeCreditorOrCreditCardsAccount, IGrouping<Guid, SupplierPaymentRecordWithDiscountsAndFeesLine> grouped, IDictionary<Guid, BillBalanceWithCard> keyMaps)
        {
            var huxleyLine = payBillService.GetNewEventLine();
            huxleyLine.AccountId = tradeCreditorOrCreditCardsAccount;
            huxleyLine.Amount.Value = grouped.Sum(i => i.AmountApplied);
            // Nullable Sum skips null foreign amounts and gives 0 when all are null.
            huxleyLine.AmountForeign = grouped.Sum(i => i.AmountAppliedForeign);

            // The indexer expects the grouped UID in the bill balances and throws
            // KeyNotFoundException when the lookup did not return it.
            huxleyLine.PurchaseEventId = keyMaps[grouped.Key].BillId;

            return huxleyLine;
        }

        /// <summary>
        /// Purchase-order counterpart: summed amounts go against the trade creditors account,
        /// linked to the order's RecordId from the purchase order balances.
        /// </summary>
        private static IPayBillToPurchaseOrderLine PayBillToPurchaseOrderLine(IPayBillEventService payBillService, int? tradeCreditorOrCreditCardsAccount, IGrouping<Guid, SupplierPaymentRecordWithDiscountsAndFeesLine> grouped, IDictionary<Guid, PurchaseOrderWithBalanceDto> keyMaps)
        {
            var huxleyLine = payBillService.GetNewOrderLine();
            huxleyLine.AccountId = tradeCreditorOrCreditCardsAccount;
            huxleyLine.Amount.Value = grouped.Sum(i => i.AmountApplied);
            huxleyLine.AmountForeign = grouped.Sum(i => i.AmountAppliedForeign);

            huxleyLine.PurchaseOrderId = keyMaps[grouped.Key].RecordId;

            return huxleyLine;
        }

        private string GetPayeeAddress(SupplierPaymentRecordWithDiscountsAndFees apiEntity)
        {
            // Uses the request's PayeeAddress when given; otherwise the fallback builds one from
            // the supplier card.
            return apiEntity.PayeeAddress.GetValueOrDefaultOrBlank(() =>
            {
                var card = _data.Supplier();
                // Returns null only when both the name and the first address line are null;
                // otherwise the name goes on its own line, followed by the address.
                if (card.CardFormattedName == null && card.FormattedAddress1 == null)
                {
                    return null;
                }

                var sb = new System.Text.StringBuilder();
                sb.AppendLine(card.CardFormattedName);
                sb.Append(card.FormattedAddress1);

                return sb.ToString();
            });
        }

        /// <summary>
        /// Fills the statement fields from the request, falling back to the supplier's stored
        /// values. The compliance region decides whether auto text is made and whether the NZ-only
        /// fields are set.
        /// </summary>
        private void MapElectronicPaymentDetails(ApiCompanyFile apiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees apiEntity, IPayBillEvent huxleyAggregate, string paymentNumber)
        {
            var complianceRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile);
            var supplier = _data.Supplier();

            // Text01 precedence: the request's particulars, then the supplier's particulars, then
            // auto text in AUS when a paying account resolved, else null.
            huxleyAggregate.Text01 = apiEntity.StatementParticulars.GetValueOrDefaultOrBlank(() =>
            {
                if (!string.IsNullOrEmpty(supplier.StatementParticulars))
                {
                    return supplier.StatementParticulars;
                }

                if (complianceRegion == ComplianceRegion.AUS)
                {
                    if (_data.GetAccountId().HasValue)
                    {
                        // Auto statement text is the localized SpendMoney prefix, a space and the
                        // payment number.
                        return Languages.SpendMoney_AutoStatementText + " " + paymentNumber;
                    }
                }

                return null;
            });

            // Text02 and Text03 are only set for NZ files; in other regions they stay as the new
            // event left them.
            if (complianceRegion == ComplianceRegion.NZ)
            {
                huxleyAggregate.Text02 = apiEntity.StatementCode.GetValueOrDefaultOrBlank(() => supplier.StatementCode);
                huxleyAggregate.Text03 = apiEntity.StatementReference.GetValueOrDefaultOrBlank(() => supplier.StatementReference);
            }
        }

        /// <summary>
        /// Turns HuxleyLinkedAccountForDiscountNotSetCode into an API error on the Lines path with
        /// a discount-specific message; all other codes use the base translation.
        /// </summary>
        protected internal override ValidationResult TranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result)
        {
            if ((int)result.Code == HuxleyLinkedAccountForDiscountNotSetCode)
            {
                return new ValidationResult(
                    ValidationErrorCodes.LinkedAccountForElectronicPaymentsNotSet,
                    JSonPath.PathFor<SupplierPaymentRecordWithDiscountsAndFees, IEnumerable<SupplierPaymentRecordWithDiscountsAndFeesLine>>(c => c.Lines),
                    Severity.Error,
                    "Linked Account for Discounts is not set");
            }
            return base.TranslateHuxleyValidation(result);
        }

        /// <summary>
        /// Groups the lookups for one request as Func properties built with Extensions.Memoize.
        /// Validators and mappers call them, for example GetBillBalances(), wherever they need the
        /// data.
        /// </summary>
        private class DependentData
        {
            public DependentData(
                ICommandContext commandContext,
                ApiCompanyFile apiCompanyFile,
                SupplierPaymentRecordWithDiscountsAndFees apiEntity,
                bool isForeignPayment)
            {
                // Resolves the supplier card by the request's Supplier UID and DisplayID; mapping
                // uses its record id, name, address and statement defaults.
                Supplier = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetCardDetails(apiCompanyFile, apiEntity.Supplier.UID, apiEntity.Supplier.DisplayID, CardType.Supplier));

                // Fetches balances only for PurchaseOrder lines, passing each UID once through
                // Distinct and the foreign flag to the lookup.
                GetPurchaseOrderBalances =
                    Extensions.Memoize(() => apiEntity.Lines.Maybe(l => commandContext.SurrogateKeyHelper.GetPurchaseOrderDtos(
                                                                       apiCompanyFile,
                                                                       l.Where(t => t.Type == SupplierPaymentLineType.PurchaseOrder)
                                                                        .Select(p => p.Purchase.UID)
                                                                        .Distinct()
                                                                        .ToArray(),
                                                                       isForeignPayment)));

                // Electronic payments always use the company's linked electronic-payments account;
                // any other PayFrom resolves the request's Account UID, guarded by Maybe.
                GetAccountId = Extensions.Memoize(() =>
                {
                    if (apiEntity.PayFrom == PayFrom.ElectronicPayments)
                    {
                        return commandContext.DefaultAccountHelper.GetElectronicPaymentsAccountId(apiCompanyFile);
                    }

                    return apiEntity.Account.Maybe(a => commandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.Account.UID));
                });

                // Fetches balances and suppliers for Bill lines in foreign or local mode, keyed by
                // BillUid for the validators and for MapLines.
                GetBillBalances = Extensions.Memoize(() => apiEntity.Lines.Maybe(l => commandContext.SupplierPaymentHelper.GetBillsBalancesAndSuppliers(
                                                                                                apiCompanyFile,
                                                                                                l.Where(t => t.Type == SupplierPaymentLineType.Bill)
                                                                                                 .Select(line => line.Purchase.UID)
                                                                                                 .ToArray(),
                                                                                                isForeignPayment)
                                                                                            .ToList())
                                                                .ToDictionary(g => g.BillUid));
            }

            /// <summary>
            /// Bill balances keyed by bill UID, supplying BillId and BalanceDue.
            /// </summary>
            public Func<IDictionary<Guid, BillBalanceWithCard>> GetBillBalances { get; private set; }

            /// <summary>
            /// Paying account id, or null when the linked or supplied account does not resolve.
            /// </summary>
            public Func<int?> GetAccountId { get; private set; }

            /// <summary>
            /// Purchase order balances keyed by purchase UID, supplying RecordId and BalanceDue.
            /// </summary>
            public Func<IDictionary<Guid, PurchaseOrderWithBalanceDto>> GetPurchaseOrderBalances { get; private set; }

            /// <summary>
            /// Supplier card details for the request's supplier.
            /// </summary>
            public Func<CardDetailsDto> Supplier { get; private set; }
        }
    }
}
