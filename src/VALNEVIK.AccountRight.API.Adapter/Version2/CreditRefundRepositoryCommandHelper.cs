/*
 * Validates and fills in credit refunds raised against a sale invoice in the version 2 API.
 * GetAndValidateSaleEvent resolves the refund's invoice UID to its business event, and the
 * Validate methods check that event. The invoice must be in credit and not in a foreign currency,
 * and must belong to the refund's customer when one is given. The amount must be non-zero and no
 * more than the invoice's absolute tax-inclusive total. SetAddress and SetMemo fill the refund
 * event from the customer card and the invoice, and TranslateHuxleyValidation maps two core codes
 * to API errors.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    public partial class CreditRefundRepositoryCommandHelper : CommandHelperBase4<IPayRefundEvent, CreditRefund, IPayRefundEventService, ICommandContext>
    {
        public CreditRefundRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        { }

        /// <summary>
        /// Loads the invoice's card by CardId, which must have a value or .Value throws. The
        /// address is the card's name (person name for individuals, company name otherwise), then
        /// CRLF, then the first address whose text is non-empty. If no address has text, only the
        /// name is used. For example, company Alpha with a blank first address and a second address
        /// "1 High St" gives "Alpha\r\n1 High St".
        /// </summary>
        protected void SetAddress(ApiCompanyFile companyFile, IPayRefundEvent huxleyEntity, BusinessEventDto saleEvent)
        {
            var customerCard = companyFile.CreateService<ICardService>().GetItemById(saleEvent.CardId.Value);

            foreach (var address in customerCard.Addresses)
            {
                var value = address.Value;
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    huxleyEntity.Address = (customerCard.IsIndividual ? customerCard.Name : customerCard.CompanyName) + "\r\n" + value.ToString();
                    return;
                }
            }

            huxleyEntity.Address = customerCard.IsIndividual ? customerCard.Name : customerCard.CompanyName;
        }

        /// <summary>
        /// Lazy iterator, so the error appears only when enumerated. A balance due of zero or more
        /// means the invoice is not in credit: -50 passes and 0 fails.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateInvoiceIsCreditNote(BusinessEventDto businessEventDto, CreditRefund apiEntity)
        {
            if (businessEventDto.BalanceDue >= 0)
            {
                yield return ValidationErrorCodes.CreditRefundInvoiceDueMustBeCredit.AsError()
                                                               .WithMessage("Invoice used on credit refund must be in credit status")
                                                               .AndDetails(JSonPath.PathFor((CreditRefund refund) => refund.Invoice))
                                                               .WithSeverity(Severity.Fatal)
                                                               .AsResult();
            }
        }

        /// <summary>
        /// Any foreign currency id on the invoice yields one fatal error. It is built directly with
        /// the code, the key "ForeignInvoice" and the string "400".
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateInvoiceIsForeign(BusinessEventDto businessEventDto, CreditRefund apiEntity)
        {
            if (businessEventDto.ForeignCurrencyId.HasValue)
            {
                var foreignInvoiceError = ValidationErrorCodes.CreditRefundInvoiceForeignCurrency;

                yield return new ValidationResult(Error.CreateError((int)foreignInvoiceError, null, foreignInvoiceError.ToMessage(null), "ForeignInvoice", Severity.Fatal, ((int)foreignInvoiceError).ToString(), "400"));
            }
        }

        /// <summary>
        /// Compares against the absolute tax-inclusive amount because a credit invoice carries a
        /// negative total. For an invoice of -120, an amount of 120 passes and 120.01 fails. Both
        /// checks are evaluated independently.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateAmount(ApiCompanyFile apiCompanyFile, CreditRefund apiEntity, BusinessEventDto businessEventDto, ISurrogateKeyHelper surrogateKeyHelper)
        {
            if (apiEntity.Amount > Math.Abs(businessEventDto.TaxInclusiveAmount))
            {
                yield return ValidationErrorCodes.CreditRefundAmountTooHigh.AsError().WithMessage("Credit Refund amount must be less than or equal credit available on Invoice")
                                                     .AndDetails(JSonPath.PathFor((CreditRefund refund) => refund.Amount))
                                                     .WithSeverity(Severity.Fatal).AsResult();
            }

            if (apiEntity.Amount == 0)
            {
                yield return ValidationErrorCodes.CreditRefundAmountZero.AsError().WithMessage("Credit Refund amount must be a non zero value")
                                                     .AndDetails(JSonPath.PathFor((CreditRefund refund) => refund.Amount))
                                                     .WithSeverity(Severity.Fatal).AsResult();
            }
        }

        /// <summary>
        /// Runs only when the refund names a customer. It then compares the invoice's card id with
        /// the one resolved lazily through data.GetCardId.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateCustomerAndInvoiceCustomerMismatch(CreditRefund apiEntity,
            BusinessEventDto businessEventDto, DependantData data)
        {

            if (apiEntity.Customer != null && businessEventDto.CardId != data.GetCardId())
            {
                yield return ValidationErrorCodes.CreditRefundCustomerMismatch.AsError().WithMessage("Customer on credit refund must match customer on Invoice")
                                                     .AndDetails(JSonPath.PathFor((CreditRefund refund) => refund.Customer))
                                                     .WithSeverity(Severity.Fatal).AsResult();
            }
        }

        /// <summary>
        /// Reads apiEntity.Invoice.UID directly, so Invoice must be non-null. No match throws a
        /// ValidationException for the missing "Invoice" dependant, and Single() throws if more
        /// than one entry comes back.
        /// </summary>
        private static BusinessEventDto GetAndValidateSaleEvent(ApiCompanyFile apiCompanyFile, CreditRefund apiEntity, ISurrogateKeyHelper surrogateKeyHelper)
        {
            var saleEvents = surrogateKeyHelper.GetBusinessEventDtos(apiCompanyFile, new[] { apiEntity.Invoice.UID });

            if (!saleEvents.Any())
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.DependantObjectMissing, "Invoice")
                });
            }

            return saleEvents.Single().Value; 
        }

        /// <summary>
        /// A supplied memo, even an empty one, is kept as is. Only a null memo is generated, as
        /// "&lt;name&gt;: Credit from &lt;event id&gt;", using the person name for individuals and
        /// the company name otherwise. With no customer it is just ": Credit from &lt;event
        /// id&gt;", so event id 42 gives ": Credit from 42".
        /// </summary>
        private static void SetMemo(ICard customer, CreditRefund cr, IPayRefundEvent huxleyAggregate, BusinessEventDto beDto)
        {
            if (cr.Memo == null)
            {
                var memo = ": Credit from " + beDto.EventId;
                if (customer != null)
                {
                    if (customer.IsIndividual)
                    {
                        memo = customer.Name + memo;
                    }
                    else
                    {
                        memo = customer.CompanyName + memo;
                    }
                }
                huxleyAggregate.Memo = memo;
            }
            else
            {
                huxleyAggregate.Memo = cr.Memo;
            }
        }

        /// <summary>
        /// Code 4232 becomes a warning on Date, and 1026 becomes a fatal high-amount error on
        /// Amount. Every other code goes to the base translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result, CreditRefund entity)
        {
            if ((int)result.Code == 4232)
            {
                return new ValidationResult(ValidationErrorCodes.CreditWarningForwardsDateUsed, JSonPath.PathFor((CreditRefund cr) => cr.Date), Severity.Warning);
            }
            else if((int)result.Code == 1026)//AllowableAmountIsExceeded.
            {
                return new ValidationResult(ValidationErrorCodes.AmountIsHigh, JSonPath.PathFor((CreditRefund cr) => cr.Amount), Severity.Fatal);
            }

            return base.TranslateHuxleyValidation(result, entity);
        }
		
		/// <summary>
		/// Holds the refund's customer and account lookups as delegates passed through Memoize, so
		/// no surrogate-key lookup runs until a delegate is called.
		/// </summary>
		private class DependantData
        {
            public Func<int?> GetCardId { get; private set; }
            public Func<int?> GetAccountId { get; private set; }

            public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext, CreditRefund entity)
            {
                // Looks the customer up by UID and display id with the individual-customer card
                // type. The lookup goes through Maybe on entity.Customer.
                GetCardId = ((Func<int?>)(() => entity.Customer.Maybe((CustomerLink c) => commandContext.SurrogateKeyHelper.GetCardId(companyFile, c.UID, c.DisplayID, CardType.IndividualCustomer)))).Memoize<int?>();
                // Reads entity.Account.UID directly, so Account must be non-null whenever
                // GetAccountId is called.
                GetAccountId = ((Func<int?>)(() => commandContext.SurrogateKeyHelper.GetAccountId(companyFile, entity.Account.UID))).Memoize<int?>();
            }
        }
    }
}
