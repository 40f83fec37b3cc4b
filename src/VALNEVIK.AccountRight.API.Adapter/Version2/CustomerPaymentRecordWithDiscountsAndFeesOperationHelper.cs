/*
 * Records a customer payment against invoices and sale orders, with optional discounts, a finance
 * charge and online payment fees, and returns links to the records created. ExecuteInternal
 * resolves each requested sale UID to an internal id and currency id, fetches balances, and runs
 * Validate, throwing every failure together before anything is built. It then maps the request
 * into a receive-payment aggregate and container holding payment lines, discount events and a
 * finance charge, and lets a settlement service add online invoice fees. Finally it processes the
 * container inside DoHuxleyCall and turns the saved ids back into UIDs and numbers. A
 * DependantData instance memoizes the customer card lookup that validation and mapping share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Utilities;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
    using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
    /// <summary>
    /// Handles one request type through the multi-currency base. ExecuteInternal is the entry
    /// point, and the private methods are steps it calls in a fixed order: the Validate* methods
    /// run first, then the mapping and container-building methods.
    /// </summary>
    public class CustomerPaymentRecordWithDiscountsAndFeesOperationHelper :
        MultiCurrencyOperationHelperBase
            <CustomerPaymentRecordWithDiscountsAndFees, CustomerPaymentRecordWithDiscountsAndFeesResponse>
    {
        /// <summary>
        /// Gives access to surrogate key lookups, balance queries and default accounts. Every
        /// database-facing step in this class goes through it.
        /// </summary>
        private readonly ICommandContext _commandContext;

        public CustomerPaymentRecordWithDiscountsAndFeesOperationHelper(ICommandContext commandContext,
                                                                        IMultiCurrencyHelper multiCurrencyHelper)
            : base(multiCurrencyHelper, true)
        {
            _commandContext = commandContext;
        }

        /// <summary>
        /// Needs at least one Invoice or Order line. A request whose lines are all of another type,
        /// such as Discount, fails here, and so does a request with no lines.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateAtLeastOneLine(CustomerPaymentRecordWithDiscountsAndFees request)
        {
            if (!request.Lines.Any(t => t.Type == CustomerPaymentLineType.Invoice ||
                                        t.Type == CustomerPaymentLineType.Order))
            {
                yield return new ValidationResult(ValidationErrorCodes.CommonCrossValidationAtLeastOneLine,
                    JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees,
                        IEnumerable<CustomerPaymentRecordWithDiscountsAndFeesLine>>(c => c.Lines));
            }
        }

        /// <summary>
        /// The balance query returns one entry per invoice it can find a balance for. Comparing
        /// that count with the number of distinct invoice UIDs catches requested invoices that got
        /// no balance. For example, 3 distinct invoice UIDs with 2 balances yields the error.
        /// Bundled payments and requests without invoice lines skip the check.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateInvoiceStatusValid(
            CustomerPaymentRecordWithDiscountsAndFees request,
            ApiCompanyFile apiCompanyFile,
            Dictionary<Guid, decimal> balances,
            IDictionary<Guid, Tuple<int, int?>> invoiceForeignCurrencyMap)
        {
            var anyHuxInvoiceLine = request.Lines.Any(x => x.Type == CustomerPaymentLineType.Invoice) &&
                                    request.PaymentSource != TransactionSource.Bundled;

            // Distinct UIDs are counted so that several lines paying the same invoice count once,
            // which matches the one balance per invoice.
            if (!anyHuxInvoiceLine || balances.Count() == request.Lines.Where(x => x.Type == CustomerPaymentLineType.Invoice).Select(x => x.Sale.UID).Distinct().Count())
            {
                yield break;
            }

            // The invoice is closed so it's balance does not match what is given in the call to CustomerPaymentHelper.GetInvoiceBalances
            yield return new ValidationResult(ValidationErrorCodes.CommonCrossValidationInvoiceStatusValid,
                JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees,
                    IEnumerable<CustomerPaymentRecordWithDiscountsAndFeesLine>>(c => c.Lines));
        }

        /// <summary>
        /// Rejects a discount on an invoice that the payment does not fully settle. Lines are
        /// summed per invoice, so a discount is allowed only when amount plus discount across all
        /// of that invoice's lines reaches its balance. The foreign flag picks the foreign or the
        /// local amount fields.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateInvoicePaymentIsNotAPartialPaymentWithDiscounts(bool isForeign,
             CustomerPaymentRecordWithDiscountsAndFees request,
              Dictionary<Guid, decimal> balances)
        {
            var anyHuxInvoiceLine = request.Lines.Any(x => x.Type == CustomerPaymentLineType.Invoice);

            // A null or empty balance set means there is nothing to compare against, so no error
            // is raised here.
            if (!anyHuxInvoiceLine || balances == null || !balances.Any())
            {
                yield break;
            }

            var invoices = request.Lines.Where(i => i.Type == CustomerPaymentLineType.Invoice)
                                  .GroupBy(invoice => invoice.Sale.UID)
                                  .ToList();
            foreach (var item in invoices)
            {
                // Worked example for a balance of 100. Amount 80 plus discount 10 gives 90, which
                // is less than 100, so it fails. Amount 90 plus discount 10 gives 100, which
                // passes. A group with no discount, or whose UID has no balance, never fails.
                if (isForeign
                    ? item.Sum(i => i.DiscountAppliedForeign.GetValueOrDefault()) > 0 && balances.ContainsKey(item.Key)
                      && item.Sum(i => i.AmountAppliedForeign.GetValueOrDefault() + i.DiscountAppliedForeign.GetValueOrDefault()) < balances[item.Key]
                    : item.Sum(i => i.DiscountApplied) > 0 && balances.ContainsKey(item.Key) &&
                      item.Sum(i => i.AmountApplied + i.DiscountApplied) < balances[item.Key])
                {
                    // The reported index is the position of the first request line whose sale UID
                    // matches this invoice.
                    yield return new ValidationResult(Error.CreateError(
                        ValidationErrorCodes.CommonCustomerPaymentDiscountsAreNotSupportedOnPartialPayments,
                        message: string.Format("Line[{0}] is a partial payment",
                            GetLineIndexByUID(request, item.Key))));
                }
            }
        }

        /// <summary>
        /// Checks that an Order line's sale is an order with a known balance. A UID missing from
        /// orderBalances falls back to -1, so it fails the same way as a negative balance. Lines of
        /// other types and lines with no Sale pass.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateOrderBalance(CustomerPaymentRecordWithDiscountsAndFeesLine line,
                                                                   int index,
            Dictionary<Guid, decimal> orderBalances, string saleUidPath)
        {
            if (line.Maybe(t => t.Sale, null).Maybe(t =>
                line.Type == CustomerPaymentLineType.Order && orderBalances.GetValueOr(t.UID, () => -1) < 0, false))
            {
                yield return new ValidationResult(ValidationErrorCodes.CustomerPaymentInvalidSaleLinkedToOrderLine
                    , saleUidPath);
            }
        }

        /// <summary>
        /// Checks a single Order line rather than a group per order: its own amount plus discount
        /// must reach the order balance whenever it carries a discount. The foreign branch reads
        /// the nullable foreign fields, treating null as 0. The local branch reads the plain
        /// decimal fields.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateOrderPaymentIsNotAPartialPaymentWithDiscounts(bool isForeignPayment,
            CustomerPaymentRecordWithDiscountsAndFeesLine line, int index,
            Dictionary<Guid, decimal> orderBalances, string saleUidPath)
        {
            if (isForeignPayment)
            {
                if (line.Maybe(t => t.Sale, null).Maybe(t =>
                     {

                         if (line.Type == CustomerPaymentLineType.Order && line.DiscountAppliedForeign.GetValueOrDefault() > 0)
                         {
                             // The balance must exist before the indexer on the next check can
                             // read it. Without this guard a UID missing from orderBalances would
                             // throw instead of being skipped.
                             return orderBalances.ContainsKey(line.Sale.UID);
                         }

                         return false;
                     }, false))
                {
                    // For example, an order balance of 200 with 150 applied and 20 discount gives
                    // 170, which is below 200, so it is flagged as a discounted partial payment.
                    if (line.AmountAppliedForeign.GetValueOrDefault() + line.DiscountAppliedForeign.GetValueOrDefault() < orderBalances[line.Sale.UID])
                    {
                        yield return new ValidationResult(
                            ValidationErrorCodes.CommonCustomerPaymentDiscountsAreNotSupportedOnPartialPayments,
                            saleUidPath);
                    }
                }
            }
            else if (line.Maybe(t => t.Sale, null).Maybe(t =>
                line.Type == CustomerPaymentLineType.Order && line.DiscountApplied > 0 &&
                                                           orderBalances.ContainsKey(line.Sale.UID), false))
            {
                // Same comparison as the foreign branch, using local amounts. The containment
                // check in the condition above guarantees the key exists here.
                if (line.AmountApplied + line.DiscountApplied < orderBalances[line.Sale.UID])
                {
                    yield return new ValidationResult(
                        ValidationErrorCodes.CommonCustomerPaymentDiscountsAreNotSupportedOnPartialPayments,
                        saleUidPath);
                }
            }
        }

        /// <summary>
        /// Rejects a request whose TransactionUID already maps to a saved receive-payment business
        /// event. This stops the same transaction from being posted twice.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateUniqueCustomerPayment(
                                  CustomerPaymentRecordWithDiscountsAndFees request, ApiCompanyFile apiCompanyFile)
        {
            if (_commandContext.SurrogateKeyHelper.GetBusinessEventUidByTransactionUid(
                    apiCompanyFile, request.TransactionUID, BusinessEventOfType.ReceivePayment).HasValue)
            {
                yield return new ValidationResult(
                    ValidationErrorCodes.DuplicateTransactionUidFoundDuringPost,
                    JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, Guid?>(c => c.TransactionUID)
                );
            }

        }

        /// <summary>
        /// Every lookup and all validation happen before the aggregate is created, so a failing
        /// request builds nothing. The Huxley processing and the follow-up lookups for the response
        /// all run inside DoHuxleyCall.
        /// </summary>
        public override CustomerPaymentRecordWithDiscountsAndFeesResponse ExecuteInternal(
           IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile,
           CustomerPaymentRecordWithDiscountsAndFees request)
        {
            var isMultiCurrencyBusinessEvent = MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(apiCompanyFile, request);

            // Built once here and passed to both Validate and the mapping step, so the memoized
            // card id is looked up only once.
            var dependantData = new DependantData(apiCompanyFile, _commandContext, request);

            // Distinct UIDs are used because several request lines may pay the same sale. Each map
            // entry holds the internal id in Item1 and the sale's currency id in Item2.
            var requestInvoiceIds = request.Lines.Where(i => i.Type == CustomerPaymentLineType.Invoice)
                                              .Select(i => i.Sale.UID).Distinct().ToArray();

            var requestOrderIds = request.Lines.Where(i => i.Type == CustomerPaymentLineType.Order)
                                              .Select(i => i.Sale.UID).Distinct().ToArray();

            var invoiceForeignCurrencyMap = _commandContext.SurrogateKeyHelper.GetBusinessEventIdsWithForeignCurrencyId(
                apiCompanyFile, requestInvoiceIds);

            // Only invoices the key helper resolved appear in the map, so UIDs it could not
            // resolve drop out of the balance query.
            var requestHuxleyInvoices = invoiceForeignCurrencyMap.Values.Select(x => x.Item1).ToArray();

            var invoiceBalances = _commandContext.CustomerPaymentHelper
                .GetInvoiceBalances(apiCompanyFile, requestHuxleyInvoices, isMultiCurrencyBusinessEvent)
                .ToDictionary(x => x.Item1, y => y.Item2);

            var orderForeignCurrencyMap =
                _commandContext.SurrogateKeyHelper.GetSaleOrderIdsWithForeignCurrencyId(apiCompanyFile, requestOrderIds);

            var requestHuxleyOrders = orderForeignCurrencyMap.Values.Select(x => x.Item1).ToArray();

            var orderBalances = _commandContext.CustomerPaymentHelper
                .GetOrderBalances(apiCompanyFile, requestHuxleyOrders, isMultiCurrencyBusinessEvent);

            // ToList forces the lazy validators to run now, so every error is collected and thrown
            // in a single ValidationException rather than one at a time.
            var validationResults = Validate(apiCompanyFile, request, dependantData, invoiceForeignCurrencyMap,
                orderForeignCurrencyMap, invoiceBalances, orderBalances).ToList();

            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            var receivePaymentAggregate = apiCompanyFile.CreateService<IReceivePaymentEventService>().GetNewItem();

            // Order entries are reduced to their internal ids, while the invoice map keeps its
            // currency tuples for the mapping step.
            var receivePaymentContainer = MapApiEntityToHuxleyAggregateContainer(apiCompanyFile,
                request, receivePaymentAggregate, orderForeignCurrencyMap.ToDictionary(x => x.Key, y => y.Value.Item1),
                invoiceForeignCurrencyMap, dependantData);

            var receivePaymentContainerService = apiCompanyFile.CreateService<IReceivePaymentContainerService>();

            // The fee step runs only after mapping, because it reads the AccountId and CardId that
            // mapping sets on the aggregate.
            if (requestHuxleyInvoices.Any())
            {
                BuildOnlineInvoicePaymentRelatedFees(apiCompanyFile, request, requestHuxleyInvoices,
                receivePaymentContainer, receivePaymentAggregate);
            }

            return DoHuxleyCall(() =>
            {
                IReceivePaymentContainerResult huxleyResult;
                receivePaymentContainerService.ProcessContainerRecPayment(
                    receivePaymentContainer, out huxleyResult);

                // A missing saved id becomes 0 through GetValueOrDefault before the UID lookup.
                var customerPaymentUid =
                    _commandContext.SurrogateKeyHelper.GetBusinessEventUid(
                        apiCompanyFile, huxleyResult.SavedReceivePaymentId.GetValueOrDefault());
                var responseInstance = new CustomerPaymentRecordWithDiscountsAndFeesResponse()
                {
                    CustomerPayment = new CustomerPaymentLink
                    {
                        UID = customerPaymentUid,
                        ReceiptNumber = huxleyResult.SavedReceivePaymentEventId
                    }
                };

                if (huxleyResult.ListOfSaleEventToPrint != null)
                {
                    // Each entry returned here describes an invoice, together with a credit
                    // settlement when one was created for it.
                    var invoicesToPrint =
                        _commandContext.CustomerPaymentHelper.GetInvoicesToPrintWithCreditSettlements(apiCompanyFile,
                            huxleyResult.ListOfSaleEventToPrint.ToArray()).ToList();

                    // Entries with a credit settlement fill both DiscountAppliedInvoices and
                    // CreditSettlements, so the two arrays line up entry by entry.
                    responseInstance.DiscountAppliedInvoices = invoicesToPrint.Where(e => e.CreditSettlementUID.HasValue)
                        .Select(e => new InvoiceLink
                        {
                            UID = e.InvoiceUID,
                            Number = e.InvoiceNumber
                        }).ToArray().ConvertToNullIfZeroLength();

                    responseInstance.CreditSettlements = invoicesToPrint.Where(e => e.CreditSettlementUID.HasValue)
                        .Select(e => new CreditSettlementLink
                        {
                            UID = (Guid)e.CreditSettlementUID,
                            Number = e.CreditSettlementNumber
                        }).ToArray().ConvertToNullIfZeroLength();

                    // An entry without a credit settlement is taken as the finance charge invoice.
                    // Only the first such entry is used.
                    responseInstance.FinanceChargeInvoice = invoicesToPrint.Where(e => !e.CreditSettlementUID.HasValue)
                        .Select(e => new InvoiceLink
                        {
                            UID = e.InvoiceUID,
                            Number = e.InvoiceNumber
                        }).FirstOrDefault();
                }

                // Set when processing created a surcharge cash receipt. Its receive-money record
                // is reported as SurchargeReceiveMoney.
                if (huxleyResult.SurchargeCashReceiptEventId.HasValue)
                {
                    var receiveMoneyToPring =
                        _commandContext.CustomerPaymentHelper.GetReceiveMoneyToPrint(
                            apiCompanyFile, huxleyResult.SurchargeCashReceiptEventId.Value).ToList();

                    responseInstance.SurchargeReceiveMoney = receiveMoneyToPring.Select(e => new ReceiveMoneyTxnLink
                    {
                        UID = e.ReceiveMoneyUID,
                        Number = e.ReceiveMoneyNumber
                    }).FirstOrDefault();
                }

                // Set when processing created a merchant expense. Its spend-money transaction is
                // reported as MerchantFees.
                if (huxleyResult.MerchantExpenseEventId.HasValue)
                {
                    var merchantExpenseResult =
                        _commandContext.CustomerPaymentHelper.GetMerchantExpenseTransaction(
                            apiCompanyFile, huxleyResult.MerchantExpenseEventId.Value);
                    responseInstance.MerchantFees = new MerchantFeesLink
                    {
                        UID = merchantExpenseResult.SpendMoneyUid,
                        Number = merchantExpenseResult.SpendMoneyNumber
                    };
                }

                return responseInstance;

            }); 
        }

        /// <summary>
        /// Asks the provider for a settlement service for this request. When it returns null, the
        /// ?. operator skips the whole chain and no fees are added. Otherwise the service gets the
        /// invoice ids, the command context and the payment's account and card, and then builds its
        /// part into the container.
        /// </summary>
        private void BuildOnlineInvoicePaymentRelatedFees(ApiCompanyFile apiCompanyFile,
               CustomerPaymentRecordWithDiscountsAndFees request, int[] invoiceIds,
               IReceivePaymentContainer receivePaymentContainer, IReceivePaymentEvent receivePaymentAggregate)
        {
            var provider = new CustomerPaymentFlowServiceProvider(apiCompanyFile, request);
            var settlementService = provider.GetSettlementService();
            settlementService?.AddPaymentContext(context =>
            {
                context.InvoiceIds = invoiceIds;
                context.CommandContext = _commandContext;
                context.PaymentAccountId = receivePaymentAggregate.AccountId;
                context.CardId = receivePaymentAggregate.CardId;
            })
                  .WithValidation()
                  .BuildPaymentContainer(receivePaymentContainer);
        }

        /// <summary>
        /// Runs the checks that apply to every payment first. It then appends either the foreign or
        /// the local currency checks, depending on whether the payment is multi-currency.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(
                      ApiCompanyFile apiCompanyFile,
                      CustomerPaymentRecordWithDiscountsAndFees apiEntity,
                      DependantData context,
                      IDictionary<Guid, Tuple<int, int?>> invoiceForeignCurrencyMap,
                      IDictionary<Guid, Tuple<int, int?>> orderForeignCurrencyMap,
                      Dictionary<Guid, decimal> invoiceBalances,
                      Dictionary<Guid, decimal> orderBalances)
        {
            // Recomputed from the request here, so it matches the flag ExecuteInternal passed to
            // the balance queries.
            var isForeignPayment = MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEntity);

            // The order checks run per line, with a JSON path such as Lines[2].Sale.UID. The
            // invoice partial-payment check runs once over the whole request because it groups
            // lines by invoice.
            var results = ValidateUniqueCustomerPayment(apiEntity, apiCompanyFile).Concat(
                          ValidateAtLeastOneLine(apiEntity))
                          .Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.Customer,
                                       g => context.GetCardId(), JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, Guid>(c => c.Customer.UID)))
                          .Concat(ValidateInvoiceStatusValid(apiEntity, apiCompanyFile, invoiceBalances, invoiceForeignCurrencyMap))
                          .Concat(apiEntity.Lines.SelectMany((line, index) => ValidateOrderBalance(line, index, orderBalances, $"{"Lines"}[{index}].Sale.UID")
                                       .Concat(
                                       ValidateOrderPaymentIsNotAPartialPaymentWithDiscounts(isForeignPayment, line, index, orderBalances, $"{"Lines"}[{index}].Sale.UID"))))
                                       .Concat(ValidateInvoicePaymentIsNotAPartialPaymentWithDiscounts(isForeignPayment, apiEntity, invoiceBalances)).ToList();

            // The two branches are mutually exclusive, so only one set of currency rules applies
            // to any payment.
            var validation = (isForeignPayment ?
                ValidateForeign(apiCompanyFile, apiEntity, invoiceForeignCurrencyMap, orderForeignCurrencyMap)
                : ValidateLocal(apiEntity, invoiceForeignCurrencyMap, orderForeignCurrencyMap));

            results.AddRange(validation);

            return results;
        }

        /// <summary>
        /// A local payment may only pay local sales. Any resolved invoice or order whose currency
        /// id has a value yields an error naming the first line with that sale's UID.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLocal(CustomerPaymentRecordWithDiscountsAndFees apiEntity, IDictionary<Guid, Tuple<int, int?>> invoiceForeignCurrencyMap, IDictionary<Guid, Tuple<int, int?>> orderForeignCurrencyMap)
        {
            return invoiceForeignCurrencyMap
                .Concat(orderForeignCurrencyMap)
                .Where(item => item.Value.Item2.HasValue)
                .Select(item => new ValidationResult(
                    Error.CreateError(
                            ValidationErrorCodes.CommonCannotCreateLocalPaymentForForeignSale,
                            message: string.Format("Line[{0}] is a foreign sale",
                                GetLineIndexByUID(apiEntity, item.Key)))));
        }

        /// <summary>
        /// Each sale's currency id must equal the payment's currency record id. A sale in another
        /// foreign currency gets the must-match error, and a sale with no currency id gets the
        /// local-sale error. When either error is present the method returns early and skips the
        /// per-line amount checks.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateForeign(ApiCompanyFile apiCompanyFile,
            CustomerPaymentRecordWithDiscountsAndFees apiEntity, IDictionary<Guid, Tuple<int, int?>> invoiceForeignCurrencyMap, IDictionary<Guid, Tuple<int, int?>> orderForeignCurrencyMap)
        {
            var foreignCurrencyOfPayment =
                MultiCurrencyHelper.GetCurrencyDetailsByCurrencyLink(apiCompanyFile, apiEntity.ForeignCurrency);

            var foreignCurrencyValidationResults =
                invoiceForeignCurrencyMap.Concat(orderForeignCurrencyMap).Where(item => item.Value.Item2 != foreignCurrencyOfPayment.RecordId)
                    .Select(item =>
                        item.Value.Item2.HasValue
                            ? new ValidationResult(Error.CreateError(
                                ValidationErrorCodes.CommonForeignCurrencyOfPaymentMustMatch,
                                message: "Provided foreign currency is invalid"))
                            :
                                new ValidationResult(Error.CreateError(
                                ValidationErrorCodes.CommonCannotCreateForeignPaymentForForeignSale,
                                message: string.Format("Line[{0}] is a local sale",
                                    GetLineIndexByUID(apiEntity, item.Key))))
                    ).ToList();

            if (foreignCurrencyValidationResults.Any())
            {
                return foreignCurrencyValidationResults;
            }

            var validationResults = new List<ValidationResult>();

            // Each line of a foreign payment must carry AmountAppliedForeign, because payment
            // lines and discounts take their foreign amounts from this field.
            apiEntity.Lines.ForEach(line =>
            {
                var saleIndex = GetLineIndexByUID(apiEntity, line.Sale.UID);

                if (!line.AmountAppliedForeign.HasValue)
                {
                    validationResults.Add(new ValidationResult(Error.CreateError(
                        ValidationErrorCodes.CommonValueIsRequired,
                        message: string.Format("{0} of Line[{1}] is required for a foreign payment",
                            "AmountAppliedForeign", saleIndex),
                            jsonPath:
                            JSonPath.PathFor<CustomerPaymentLine, decimal?>(l => l.AmountAppliedForeign))));
                }

            });

            return validationResults;
        }

        /// <summary>
        /// Returns the position of the first line whose sale UID matches, or -1 when none does,
        /// which is how FindIndex reports no match.
        /// </summary>
        private int GetLineIndexByUID(CustomerPaymentRecordWithDiscountsAndFees apiEntity, Guid guid)
        {
            return apiEntity.Lines.ToList().FindIndex(
                invoice => invoice.Sale.UID == guid);
        }

        /// <summary>
        /// Fills the new aggregate from the request and wraps it in a container. The card, receipt
        /// number, date, payment source, payment method and deposit account are set first. Then the
        /// payment lines are built, followed by the discount events and, for local payments only,
        /// the finance charge.
        /// </summary>
        private IReceivePaymentContainer MapApiEntityToHuxleyAggregateContainer(ApiCompanyFile apiCompanyFile,
             CustomerPaymentRecordWithDiscountsAndFees apiEntity,
             IReceivePaymentEvent huxleyAggregate, IDictionary<Guid, int> ordersMap,
             IDictionary<Guid, Tuple<int, int?>> invoiceForeignCurrencyMap, DependantData context)
        {

            // Foreign currency details are copied onto the aggregate before any of its lines are
            // built.
            MultiCurrencyHelper.HydrateForeignCurrencyDetails(apiCompanyFile, huxleyAggregate, apiEntity);

            var isMultiCurrencyBusinessEvent = MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEntity);

            var invoicesMap = invoiceForeignCurrencyMap.ToDictionary(x => x.Key, y => y.Value.Item1);

            // The card was already checked to exist in Validate, so this lookup relies on the
            // memoized id resolving.
            var card = _commandContext.SurrogateKeyHelper.GetCard(apiCompanyFile, context.GetCardId().GetValueOrDefault());
            huxleyAggregate.CardId = card.RecordId;
            huxleyAggregate.Memo = apiEntity.Memo;
            // Whitespace-only numbers become null after trimming. For example, " 123 " becomes
            // "123" and is set as the EventId, while "   " falls through to the next generated id.
            var receiptNumber = apiEntity.ReceiptNumber.Maybe(a => a.Trim().NullIfWhiteSpace(), null);
            var receivePaymentEventService = apiCompanyFile.CreateService<IReceivePaymentEventService>();
            if (string.IsNullOrEmpty(receiptNumber))
            {
                // The generated number is used only in the finance charge memo. EventId stays null
                // on the aggregate.
                receiptNumber = receivePaymentEventService.GetNextEventId();
                huxleyAggregate.EventId = null;
            }
            else
            {
                huxleyAggregate.EventId = receiptNumber;
            }
            huxleyAggregate.TransactionUID = apiEntity.TransactionUID;
            huxleyAggregate.DateOccurred = GetDateOccurred(apiEntity.Date);
            huxleyAggregate.PaymentSource =
                (TransactionSourceOption?)Converters.StringToEnum<TransactionSourceOption>()(apiEntity.PaymentSource);

            var paymentMethodId = _commandContext.SurrogateKeyHelper.GetPaymentMethodId(apiCompanyFile, apiEntity.PaymentMethod);
            // Banking details are created on demand, and only when the payment method resolves to
            // an id. Otherwise the aggregate's existing details are left alone.
            if (paymentMethodId != null)
            {
                if (huxleyAggregate.PaymentBankingDetails == null)
                {
                    huxleyAggregate.PaymentBankingDetails = new PaymentDetailsVO();
                }
                huxleyAggregate.PaymentBankingDetails.PaymentMethodId = paymentMethodId.Value;
            }

            ValidationResult validationResult;
            // An invalid deposit account is reported through the out parameter and thrown here.
            // The mismatch check inside GetAccountId throws by itself.
            var accountId = GetAndValidateAccountId(apiCompanyFile, apiEntity, out validationResult);
            if (validationResult != null)
            {
                throw new ValidationException(validationResult);
            }

            huxleyAggregate.AccountId = accountId;

            // The trade debtors account is shared by every payment line, the finance charge line
            // and the finance charge event.
            var tradeDebtorAccountId = _commandContext.DefaultAccountHelper.GetTradeDebtorAccountId(apiCompanyFile);

            GetReceivePaymentLines(tradeDebtorAccountId, apiEntity, invoicesMap, ordersMap, receivePaymentEventService)
                .ForEach(huxleyAggregate.Lines.Add);

            // SaleDiscount maps each discount event to its sale's id and a flag that is true for
            // orders.
            var receivePaymentContainer = new ReceivePaymentContainer
            {
                ReceivePayment = huxleyAggregate,
                SaleDiscount = GetDiscountLines(apiCompanyFile, apiEntity, card.GetCardName(), invoicesMap, ordersMap, isMultiCurrencyBusinessEvent),
                SettleMemoText = "{0}: Credit from {1}",
                CardName = card.GetCardName(),
                BUSINESSEVENTPROPERTY_CREATEDBYSCREEN = EventPropertyKeys.CreatedByScreen
            };

            // Creating a foreign surcharge for a foreign payment is currently not supported
            if (!isMultiCurrencyBusinessEvent && apiEntity.FinanceCharge > 0)
            {
                // The finance charge gets its own sale event in the container, and the payment
                // aggregate gets a matching line for the same amount on the trade debtors account.
                receivePaymentContainer.financeCharge =
                    this.CreateFinanceChargeEvent(apiCompanyFile, apiEntity, tradeDebtorAccountId, card,
                        receiptNumber);

                var frCjEventToSale = receivePaymentEventService.GetNewSaleEventLine();
                frCjEventToSale.AccountId = tradeDebtorAccountId;
                huxleyAggregate.Lines.Add(frCjEventToSale);

                // The line is already in the aggregate's list, so setting its fields after Add
                // still affects the saved line.
                frCjEventToSale.Amount.Value = apiEntity.FinanceCharge;
                frCjEventToSale.SaleEventId = 0;
            }

            return receivePaymentContainer;
        }


        /// <summary>
        /// Builds a finance charge sale event dated today, without a time part, for the customer's
        /// card. It has one line on the default finance charge account for the full charge. Tax is
        /// set locally using the tax code of the trade debtors account. A charge of zero or less
        /// returns null.
        /// </summary>
        private ISaleEvent CreateFinanceChargeEvent(ApiCompanyFile companyFile,
                      CustomerPaymentRecordWithDiscountsAndFees apiEntity, int? tradeDebtorAccountId, CardEntity card, string eventId)
        {
            if (apiEntity.FinanceCharge > 0)
            {
                var saleEventService = companyFile.CreateService<ISaleEventService>();

                var financeChargeEvent = saleEventService.GetNewFinanceCharge();
                financeChargeEvent.DateOccurred = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                financeChargeEvent.AccountId = tradeDebtorAccountId;
                financeChargeEvent.Memo = $"Finance Charge; {card.GetCardName()}; {eventId}";
                financeChargeEvent.CardId = card.RecordId;
                // Uses the same created-by-screen and tax-inclusive properties as the discount
                // events.
                financeChargeEvent.Properties.Add(EventPropertyKeys.CreatedByScreen, new PropertyObject(26));
                financeChargeEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                // The category is set only when the request supplies a finance charge category. It
                // is then resolved from that category's UID.
                financeChargeEvent.CategoryId = apiEntity.FinanceChargeCategory.Maybe(
                        a => _commandContext.SurrogateKeyHelper.GetCategoryId(companyFile, a.UID));

                var line = saleEventService.GetNewLine();
                line.Amount.Value = apiEntity.FinanceCharge;
                line.AccountId = _commandContext.DefaultAccountHelper.GetDefaultAccountId(companyFile,
                    DefaultAccountSettingType.FinanceCharge);
                financeChargeEvent.Lines.Add(line);

                var taxCodeLookup = new TaxCodeLookup(companyFile);
                var saleEventService2 = companyFile.CreateService<ISaleEventServiceLocalTax>();
                var taxCodeGuid = _commandContext.DefaultAccountHelper.GetAccountTaxCode(companyFile,
                    tradeDebtorAccountId.GetValueOrDefault());
                ((ITaxLocalOnlyService<ISaleEvent>)saleEventService2).SetTaxLocally(financeChargeEvent, 0,
                    taxCodeLookup.GetTaxCode(taxCodeGuid), apiEntity.FinanceCharge, taxCodeLookup.TaxCodes);

                return financeChargeEvent;
            }

            return null;
        }

        /// <summary>
        /// Picks the deposit account from DepositTo. Account needs a resolvable account link,
        /// otherwise it returns null with a validation result. Undeposited and OnlinePayment use
        /// the undeposited funds default account. Any other value returns null without a result.
        /// </summary>
        private int? GetAndValidateAccountId(ApiCompanyFile apiCompanyFile,
                                               CustomerPaymentRecordWithDiscountsAndFees apiEntity,
                                                   out ValidationResult validationResult)
        {
            validationResult = null;
            switch (apiEntity.DepositTo)
            {
                case DepositTo.Account:
                    {
                        // A missing link and a UID that does not resolve both give the same
                        // mandatory-account error.
                        var accountId = apiEntity.Account == null ? null : _commandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.Account.UID);

                        if (accountId == null)
                        {
                            validationResult = new ValidationResult(
                                ValidationErrorCodes.CommonAccountLinkIsMandatory,
                                JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, Guid>(c => c.Account.UID)
                            );
                            return null;
                        }

                        return accountId;
                    }
                case DepositTo.Undeposited:
                case DepositTo.OnlinePayment:
                    {
                        return GetAccountId(apiCompanyFile, apiEntity,
                            DefaultAccountSettingType.UndepositedFundsLinkedAccount);
                    }
            }

            return null;
        }

        /// <summary>
        /// Returns the default account for the given setting. When the request also names an
        /// account, that account must resolve to the same id, otherwise a mismatch exception is
        /// thrown. For example, a default id of 5 with a requested account resolving to 7 throws.
        /// </summary>
        private int? GetAccountId(ApiCompanyFile apiCompanyFile, CustomerPaymentRecordWithDiscountsAndFees apiEntity,
            DefaultAccountSettingType settingType)
        {

            var defaultAccountId = _commandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile,
                settingType);

            if (defaultAccountId.HasValue && apiEntity.Account != null)
            {
                if (defaultAccountId != _commandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.Account.UID))
                {
                    throw new ValidationException(new ValidationResult(ValidationErrorCodes.AccountAndSubtypeMismatch,
                        JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, AccountLink>(c => c.Account)));
                }
            }

            return defaultAccountId;
        }


        /// <summary>
        /// Produces one aggregate line per sale UID and line type, skipping Discount lines. Amounts
        /// from repeated lines are summed, so two lines of 40 and 60 on one invoice become a single
        /// line of 100. Each grouped UID must be present in the matching map, because the
        /// dictionary indexer throws on a missing key.
        /// </summary>
        private static IEnumerable<IReceivePaymentEventLineBase> GetReceivePaymentLines(int? tradeDebtorAccountId,
                              CustomerPaymentRecordWithDiscountsAndFees apiEntity,
                              IDictionary<Guid, int> invoicesMap, IDictionary<Guid, int> ordersMap, IReceivePaymentEventService receivePaymentEventService)
        {

            return apiEntity.Lines.GroupBy(line => new { line.Sale.UID, line.Type }).ToList()
                                        .Where(t => t.Key.Type != CustomerPaymentLineType.Discount).Select(grouped =>
                                        {
                                            IReceivePaymentEventLineBase recPayEventLine;
                                            // Order groups become sale-order lines. Every other
                                            // non-discount type is treated as a sale event line.
                                            if (grouped.Key.Type == CustomerPaymentLineType.Order)
                                            {
                                                recPayEventLine = receivePaymentEventService.GetNewSaleOrderLine();
                                                ((IReceivePaymentToSaleOrderLine)recPayEventLine).SaleOrderId = ordersMap[grouped.Key.UID];
                                            }
                                            else
                                            {
                                                recPayEventLine = receivePaymentEventService.GetNewSaleEventLine();
                                                ((IReceivePaymentToSaleEventLine)recPayEventLine).SaleEventId = invoicesMap[grouped.Key.UID];
                                            }

                                            // Sum over nullable decimals skips nulls, so local
                                            // payments without foreign amounts still produce a
                                            // value.
                                            recPayEventLine.AmountForeign = grouped.Sum(i => i.AmountAppliedForeign);
                                            recPayEventLine.Amount.Value = grouped.Sum(i => i.AmountApplied);

                                            recPayEventLine.AccountId = tradeDebtorAccountId;
                                            return recPayEventLine;
                                        });
        }

        /// <summary>
        /// Creates one discount sale event per invoice or order that carries a discount, summing
        /// that sale's lines. The foreign or the local discount field is used depending on the
        /// payment type.
        /// </summary>
        private Dictionary<ISaleEvent, KeyValuePair<int, bool>> GetDiscountLines(ApiCompanyFile companyFile,
            CustomerPaymentRecordWithDiscountsAndFees apiEntity, string cardName,
            IDictionary<Guid, int> invoicesMap, IDictionary<Guid, int> ordersMap, bool isForeignPayment)
        {
            var saleEventService = companyFile.CreateService<ISaleEventService>();
            var saleOrderService = companyFile.CreateService<ISaleOrderService>();
            var discountLines = new Dictionary<ISaleEvent, KeyValuePair<int, bool>>();
            foreach (var grouped in apiEntity.Lines
                .Where(i => i.Type == CustomerPaymentLineType.Invoice || i.Type == CustomerPaymentLineType.Order)
                .Where(i => i.DiscountApplied > 0 || i.DiscountAppliedForeign.GetValueOrDefault() > 0)
                .GroupBy(sale => new { sale.Sale.UID, sale.Type }))
            {

                // Lines pass the filter if either discount field is positive, but only the field
                // matching the payment type is summed. For example, a foreign payment whose lines
                // carry only a local discount sums to 0 and creates no event.
                var discountGiven = isForeignPayment ? grouped.Sum(i => i.DiscountAppliedForeign.GetValueOrDefault()) : grouped.Sum(i => i.DiscountApplied);
                if (discountGiven != 0)
                {
                    IBusinessDocument sale;
                    ISaleEvent discountEvent;
                    if (grouped.Key.Type == CustomerPaymentLineType.Invoice)
                    {
                        sale = saleEventService.GetItemById(invoicesMap[grouped.Key.UID]);

                        // Each discount is built from the loaded sale document, inside
                        // DoHuxleyCall like the main processing call.
                        discountEvent = DoHuxleyCall(() => saleEventService.GetNewDiscount((ISaleEvent)sale,
                            discountGiven));

                    }
                    else if (grouped.Key.Type == CustomerPaymentLineType.Order)
                    {
                        sale = saleOrderService.GetItemById(ordersMap[grouped.Key.UID]);
                        discountEvent = DoHuxleyCall(() => saleEventService.GetNewDiscount((ISaleOrder)sale,
                            discountGiven));
                    }
                    else
                    {
                        throw new NotSupportedException(grouped.Key.Type.ToString());
                    }

                    // The memo names the card and the sale's event id. The discount is dated with
                    // the payment date, not the current date.
                    discountEvent.Memo = $"{cardName}: Discounts on {sale.EventId}";
                    discountEvent.DateOccurred = GetDateOccurred(apiEntity.Date);
                    discountEvent.Properties.Add(EventPropertyKeys.CreatedByScreen, new PropertyObject(26)); //26 = Receive Payment
                    discountEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                    discountLines.Add(discountEvent, new KeyValuePair<int, bool>(sale.Id,
                        grouped.Key.Type == CustomerPaymentLineType.Order));
                }
            }

            return discountLines;
        }



        /// <summary>
        /// Maps specific Huxley validation codes to API error codes, each pointing at the request
        /// field involved: finance charge, lines or customer. Any other code falls through to the
        /// base mapping.
        /// </summary>
        protected internal override ValidationResult TranslateHuxleyValidation(IValidationResult result)
        {
            switch (result.Code)
            {
                case ValidationCodes.ERROR_ReceivePaymentFisExpensesAccountNotSet:
                    return new ValidationResult(ValidationErrorCodes.ValueIsInvalid,
                                JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, decimal>(
                                c => c.FinanceCharge), Severity.Error,
                                message: "Linked Account for Late Charges is not set");
                case ValidationCodes.ERROR_ReceivePaymentMissingSurchargeAccount:
                    return new ValidationResult(ValidationErrorCodes.ValueIsInvalid,
                                JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, IEnumerable<CustomerPaymentRecordWithDiscountsAndFeesLine>>(
                                c => c.Lines), Severity.Error,
                                message: "Linked Account for Discounts is not set");
                case ValidationCodes.ERROR_REC_DiscountSaleCustomerMismatch:
                case ValidationCodes.ERROR_RecievePaymentSaleEventCustomerMismatch:
                case ValidationCodes.ERROR_RecievePaymentSaleOrderCustomerMismatch:
                    return new ValidationResult(ValidationErrorCodes.CustomerMismatch,
                                JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, Guid>(
                                c => c.Customer.UID), Severity.Error,
                                message: "Customer on payment must match the customer on Invoice/Order");
                default:
                    return base.TranslateHuxleyValidation(result);
            }
        }

        /// <summary>
        /// Drops both the DateTimeKind and the time of day, so a value at 15:30 becomes midnight of
        /// the same day with an unspecified kind.
        /// </summary>
        private DateTime GetDateOccurred(DateTime dateTime)
        {
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified).Date;
        }

        /// <summary>
        /// Holds request-derived lookups that several steps need, so they are computed at most once
        /// per request.
        /// </summary>
        private class DependantData
        {
            public Func<int?> GetCardId { get; }

            public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext,
                CustomerPaymentRecordWithDiscountsAndFees entity)
            {
                // Memoize wraps the card lookup so that the first call queries the surrogate keys
                // and later calls reuse the result. The lookup uses the customer's UID and display
                // id with card type Customer.
                this.GetCardId =
                        Extensions.Memoize(
                                () =>
                                {
                                    return
                                        entity.Customer.Maybe(
                                            c =>
                                                commandContext.SurrogateKeyHelper.GetCardId(companyFile, c.UID,
                                                    c.DisplayID, CardType.Customer));
                                });
            }
        }
    }
}
