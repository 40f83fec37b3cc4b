/*
 * Implements New Zealand net settlement of card fees on a customer payment. Once the base class
 * has loaded the invoices, ConfigureSettlementService creates the merchant-fee builder and reads
 * the linked merchant-fee expense account. Validation then requires that account, and
 * BuildPaymentContainer attaches either a surcharge or a merchant expense to the payment
 * container. The GST-free tax code used here is the one coded E rather than the base class's FRE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class NzNetSettlementMethodService : SettlementMethodServiceBase
    {
        /// <summary>
        /// This stays null until ConfigureSettlementService runs, and remains null when no linked
        /// merchant-fee account is set, which ValidatePaymentData reports.
        /// </summary>
        private int? _merchantExpenseAccountId;
        private OnlineInvoicePaymentMerchantExpenseBuilder _merchantFeeBuilder;

        public NzNetSettlementMethodService(ApiCompanyFile apiCompanyFile, CustomerPaymentRecordWithDiscountsAndFees paymentRequest) 
            : base(apiCompanyFile, paymentRequest)
        {
        }

        protected override Huxley.API.Entities.ITaxCode GetGstFreeTaxCode()
        {
            return TaxCodes.FirstOrDefault(tc => tc.Code == "E"); //For GST/Spot Settlement flow, the taxCode = E (GST Excluded)
        }

        protected override void ConfigureSettlementService()
        {
            _merchantFeeBuilder = new OnlineInvoicePaymentMerchantExpenseBuilder(Context.CommandContext, ApiCompanyFile);
            _merchantExpenseAccountId = _merchantFeeBuilder.GetExpenseForMerchantFeesLinkedAccountId();
        }

        public override void BuildPaymentContainer(IReceivePaymentContainer receivePaymentContainer)
        {
            var invoices = GenerateGstApplicableInvoicesLookup();

            var surchargeBuilder = new OnlineInvoicePaymentSurchargeBuilder(Context.CommandContext, ApiCompanyFile);

            var isGstApplicableForInvoices = invoices.Any(a => a.Value);

            var transactionSourceOption = receivePaymentContainer.ReceivePayment.PaymentSource;

            // Surcharging takes this path only when at least one invoice has a GST-coded taxed
            // line and some request line has a positive surcharge. For example, a surcharge
            // against invoices with only E-coded lines falls to the merchant expense branch.
            if (isGstApplicableForInvoices && IsSurchargingApplied())
            {
                receivePaymentContainer.Surcharge = surchargeBuilder.CreateSurchargeForNetSettlementFlow(
                    PaymentRequest,
                    Invoices,
                    Context.PaymentAccountId,
                    Context.CardId,
                    GstTaxCodes,
                    GstFreeTaxCode,
                    _merchantExpenseAccountId,
                    transactionSourceOption);
            }
            else
            {
                // This branch uses the builder created in ConfigureSettlementService, so
                // AddPaymentContext must run before this method.
                receivePaymentContainer.MerchantExpense = 
                    _merchantFeeBuilder.CreateMerchantExpense(PaymentRequest, Invoices, GstFreeTaxCode, Context.PaymentAccountId, transactionSourceOption);
            }
        }

        private IDictionary<Guid?, bool> GenerateGstApplicableInvoicesLookup()
        {
            // Maps each invoice UID to whether it has a financial line with positive effective tax
            // under a GST tax code. ToDictionary throws if two loaded invoices share a UID.
            return Invoices.ToDictionary(invoice => invoice.UID, invoice =>
            {
                var isGstApplicableForInvoice = invoice.Lines
                    .OfType<Huxley.API.Entities.Lines.IFinancialLineBase>() //Restricting lines to IFinancialLineBase
                    .Where(line => line.TaxTransaction != null && //Excluding miscellaneous lines
                                   line.TaxTransaction.EffectiveTaxAmount.Value > 0) //Exclude GST free lines
                    .Any(line => GstTaxCodes.Any(tc => tc.Id == line.TaxTransaction.TaxCodeId)); //Checking all tax codes of the lines of invoice

                return isGstApplicableForInvoice;
            });
        }

        protected override void ValidatePaymentData(List<ValidationResult> validationResults)
        {
            // The net-settlement amount checks run first, so a missing account is reported
            // alongside them in one ValidationException.
            ValidateForNetSettlement(validationResults);

            if (!_merchantExpenseAccountId.HasValue)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.LinkedCompanyDefaultAccountNotSet,
                    JSonPath.PathFor<Huxley.BusinessLayer.Entities.CompanyDefaultAccount, int?>(cda => cda.AccountRecordId),
                    Severity.Medium,
                    "Linked account for Merchant Fees is not set"));
            }
        }
    }
}
