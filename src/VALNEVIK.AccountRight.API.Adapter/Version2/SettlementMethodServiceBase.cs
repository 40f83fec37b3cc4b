/*
 * Holds the shared workflow for settlement services that turn card fees on a customer payment into
 * extra records. Callers supply payment context through AddPaymentContext, which fills
 * PaymentContext, loads the invoices named by its InvoiceIds and lets the subclass configure
 * itself. WithValidation then runs the subclass checks and throws if any fail, and
 * BuildPaymentContainer writes into the receive-payment container. Tax code lists are loaded
 * lazily from the company file and cached per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// These are mutable settings filled by the delegate given to AddPaymentContext, and InvoiceIds
    /// must be set before the invoices are loaded.
    /// </summary>
    public class PaymentContext
    {
        public int? CardId { get; set; }
        public int? PaymentAccountId { get; set; }
        public IEnumerable<int> InvoiceIds { get; set; }
        public ICommandContext CommandContext { get; set; }
    }

    public abstract class SettlementMethodServiceBase : ISettlementMethodService
    {
        protected PaymentContext Context { get; }
        protected readonly ApiCompanyFile ApiCompanyFile;
        protected readonly CustomerPaymentRecordWithDiscountsAndFees PaymentRequest;
        /// <summary>
        /// This is null until AddPaymentContext runs, and later steps such as
        /// ValidateForNetSettlement join against it.
        /// </summary>
        protected List<ISaleEvent> Invoices;

        private TaxCodeLookup _taxCodeLookup;
        protected TaxCodeLookup TaxCodeLookup => _taxCodeLookup ?? (_taxCodeLookup = new TaxCodeLookup(ApiCompanyFile));
        
        private IList<ITaxCode> _taxCodes;
        /// <summary>
        /// Each lazy property is built once per instance: TaxCodes reads every lookup value, and
        /// GstTaxCodes filters that list to GST-type codes.
        /// </summary>
        protected IList<ITaxCode> TaxCodes => _taxCodes ?? (_taxCodes = TaxCodeLookup.TaxCodes.Select(x => x.Value).ToList());

        private IList<ITaxCode> _gstTaxCodes;
        protected IList<ITaxCode> GstTaxCodes => _gstTaxCodes ?? (_gstTaxCodes = TaxCodes.Where(tc => tc.CodeType == VALNEVIK.Huxley.API.Entities.TaxCodeType.GST).ToList());

        private ITaxCode _defaultGstTaxCode;
        protected ITaxCode DefaultGstTaxCode => _defaultGstTaxCode ?? (_defaultGstTaxCode = TaxCodes.FirstOrDefault(tc => tc.Code == "GST")); //Default tax code for Consolidated flow

        private ITaxCode _gstFreeTaxCode;
        /// <summary>
        /// Resolved through the virtual GetGstFreeTaxCode, so subclasses pick the code; it is null
        /// when the company file has no matching code.
        /// </summary>
        protected ITaxCode GstFreeTaxCode => _gstFreeTaxCode ?? (_gstFreeTaxCode = GetGstFreeTaxCode());
        
        protected SettlementMethodServiceBase(ApiCompanyFile apiCompanyFile, CustomerPaymentRecordWithDiscountsAndFees paymentRequest)
        {
            ApiCompanyFile = apiCompanyFile;
            PaymentRequest = paymentRequest;
            Context = new PaymentContext();
        }

        /// <summary>
        /// The order matters: the delegate must set InvoiceIds before RetrieveInvoices reads them,
        /// and subclass configuration runs last so it can rely on the loaded invoices. The method
        /// returns this for chaining.
        /// </summary>
        public ISettlementMethodService AddPaymentContext(Action<PaymentContext> settlementContext)
        {
            settlementContext?.Invoke(Context);

            SetupCommonPaymentData();

            ConfigureSettlementService();

            return this;
        }

        private void SetupCommonPaymentData()
        {
            Invoices = RetrieveInvoices();
        }

        protected virtual void ConfigureSettlementService()
        {
            //do nothing
        }

        protected virtual ITaxCode GetGstFreeTaxCode()
        {
                return TaxCodes.FirstOrDefault(tc => tc.Code == "FRE"); //For Consolidated flow, the taxCode = FRE (FRE = GST Free)
        }

        public ISettlementMethodService WithValidation()
        {
            var validationResults = new List<ValidationResult>();

            ValidatePaymentData(validationResults);

            // Returns this only when no results were collected, so the call can be chained.
            return validationResults.Any()
                ? throw new ValidationException(validationResults)
                : this;
        }
        
        #region Validation

        protected void ValidateForNetSettlement(List<ValidationResult> validationResults)
        {
            // Joins each request line to its loaded invoice by UID and sums the invoice amount,
            // surcharge and merchant fee per matched line. For example, lines against invoices of
            // 100 and 50 with surcharges of 5 and 3 give totals of 150 and 8.
            var (invoiceAmount, surchargeAmount, merchantFeeAmount) = PaymentRequest.Lines
                .Join(Invoices, line => (Guid?)line.Sale.UID, invoice => invoice.UID, (line, invoice) =>
                    (invoiceAmount: invoice.Amount.Value, surchargeAmount: line.SurchargeAmount, merchantFeeAmount: line.MerchantFeesAmount.GetValueOrDefault()))
                .Aggregate((a, b) => (a.invoiceAmount + b.invoiceAmount, a.surchargeAmount + b.surchargeAmount, a.merchantFeeAmount + b.merchantFeeAmount));

            // A surcharge or fee equal to the invoice total is rejected, not only one above it.
            if (surchargeAmount >= invoiceAmount)
            {
                validationResults.Add(new ValidationResult(
                    ValidationErrorCodes.SurchargeAmountExceedsAM, //Use translation as "AR11809" is not having descriptive message
                    JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, IEnumerable<CustomerPaymentRecordWithDiscountsAndFeesLine>>(c => c.Lines),
                    Severity.Medium));
            }

            if (merchantFeeAmount >= invoiceAmount)
            {
                validationResults.Add(new ValidationResult(
                    ValidationErrorCodes.MerchantFeeAmountExceedsAM, //Use translation as "AR11809" is not having descriptive message
                    JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, IEnumerable<CustomerPaymentRecordWithDiscountsAndFeesLine>>(c => c.Lines),
                    Severity.Medium));
            }
        }

        public virtual void BuildPaymentContainer(IReceivePaymentContainer receivePaymentContainer)
        {
            //do nothing
        }

        protected virtual void ValidatePaymentData(List<ValidationResult> validationResults)
        {

        }

        #endregion

        private List<ISaleEvent> RetrieveInvoices()
        {
            var invoiceService = ApiCompanyFile.CreateService<Huxley.Services.API.EntityServices.ISAPISaleEventService>();

            return invoiceService.GetMultipleItemsById(Context.InvoiceIds).ToList();
        }
        
        protected bool IsSurchargingApplied()
        {
            // Only positive surcharges count, so zero or negative ones leave this false.
            return PaymentRequest.Lines.Any(line => line.SurchargeAmount > 0.0M);
        }
    }
}
