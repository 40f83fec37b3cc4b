/*
 * Builds the cash payment that records online-payment surcharges and merchant fees when a customer
 * payment is net-settled, after checking that the payment can be settled.
 * ConfigureSettlementService must run before validation and building, because it stores the
 * default merchant expense account and the BAS options service that both later steps read.
 * BuildPaymentContainer groups the payment lines by the highest-rate GST code found on each paid
 * invoice. It then passes those groups to a nested fluent builder, whose callbacks add surcharge
 * and fee lines to the merchant expense account. The GST registration status is read once and
 * cached for every tax-code choice.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain.Validation;
    using VALNEVIK.Huxley.API.Entities.Lines;
    using VALNEVIK.Huxley.BusinessLayer.Entities;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API.Services.Core;

    public partial class AuNetSettlementMethodService : SettlementMethodServiceBase
    {
        #region Members

        /// <summary>
        /// Null when the company file has no default online payment merchant expense account;
        /// ValidateMerchantExpenseAccount reports that case, and every line AddLine creates is
        /// posted here.
        /// </summary>
        private int? _merchantExpenseAccountId;
        /// <summary>
        /// Set in BuildPaymentContainer before any builder callback runs, because the callbacks
        /// reach AddLine through this field.
        /// </summary>
        private TransactionBuilder _transactionBuilder;
        private IBASLinkOptionsService _basLinkOptionsService;
        /// <summary>
        /// Null means not loaded yet, so IsGstNotRegistered queries the options service again on
        /// each call while it keeps yielding null.
        /// </summary>
        private BASGSTReportinFreq? _gstReportingFreq = null;

        /// <summary>
        /// Line descriptions: the fee line uses the transaction-fee text instead of the
        /// merchant-fees text whenever any surcharge exists.
        /// </summary>
        private const string OnlinePaymentMerchantFees = "Online Payment Merchant Fees";
        private const string OnlinePaymentPayerSurcharge = "Online Payment Payer Surcharge";
        private const string OnlinePaymentTransactionFee = "Online Payment Transaction Fee";

        #endregion Members

        #region Properties

        /// <summary>
        /// Null if the tax code list has no "N-T" code; used instead of the GST or GST-free code
        /// when the company is not GST registered.
        /// </summary>
        private ITaxCode DefaultNtTaxCode => TaxCodes.FirstOrDefault(tc => tc.Code == "N-T");

        #endregion Properties

        #region Constructor

        public AuNetSettlementMethodService(ApiCompanyFile apiCompanyFile, CustomerPaymentRecordWithDiscountsAndFees paymentRequest) : base(apiCompanyFile, paymentRequest)
        {
        }
        #endregion Constructor

        #region Overrides

        protected override void ConfigureSettlementService()
        {
            _merchantExpenseAccountId = Context.CommandContext.DefaultAccountHelper.GetDefaultAccountId(this.ApiCompanyFile, DefaultAccountSettingType.SalesOnlinePaymentMerchantExpenseAccountId);
            _basLinkOptionsService = ApiCompanyFile.CreateService<IBASLinkOptionsService>();
        }

        /// <summary>
        /// Each check appends to the shared list instead of stopping, so one call can report
        /// several errors.
        /// </summary>
        protected override void ValidatePaymentData(List<ValidationResult> validationResults)
        {
            ValidateMerchantFeeAmount(validationResults);
            ValidateDuplicatedInvoices(validationResults);
            ValidateForNetSettlement(validationResults);
            ValidateMerchantExpenseAccount(validationResults);
        }

        /// <summary>
        /// A merchant fee is required only when the total surcharge is positive, and null fees
        /// count as 0. For example, surcharges 5 and 0 with both fees null give a fee total of 0,
        /// which adds MissingMerchantFee.
        /// </summary>
        private void ValidateMerchantFeeAmount(List<ValidationResult> validationResults)
        {
            var totalSurchargeAmount = PaymentRequest.Lines.Sum(line => line.SurchargeAmount);
            if (totalSurchargeAmount <= 0)
                return;

            var totalMerchantFeesAmount = PaymentRequest.Lines.Sum(line => line.MerchantFeesAmount ?? 0);
            if (totalMerchantFeesAmount == 0)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.MissingMerchantFee, JSonPath.PathFor((CustomerPaymentRecordWithDiscountsAndFeesLine cda) => cda.MerchantFeesAmount), Severity.Error, "Cannot pay invoice without merchant fee."));    
            }
        }

        private void ValidateMerchantExpenseAccount(List<ValidationResult> validationResults)
        {
            // The account id was looked up in ConfigureSettlementService; only its absence is an
            // error here.
            if (_merchantExpenseAccountId.HasValue)
            {
                return;
            }

            validationResults.Add(new ValidationResult(ValidationErrorCodes.DefaultOnlinePaymentExpenseAccountMissing, JSonPath.PathFor((CompanyDefaultAccount cda) => cda.AccountRecordId), Severity.Error, "Linked account for Merchant Fees is not set"));
        }

        /// <summary>
        /// Produces one PaymentDetail per GST code, keyed by the code's Code string. Payment lines
        /// whose sale UID matches no loaded invoice are dropped.
        /// </summary>
        private IEnumerable<PaymentDetail> GetPaymentDetails()
        {
            // For each invoice, only lines with positive effective tax whose tax code is in
            // GstTaxCodes count; the highest-rate one is the key, or GstFreeTaxCode when there is
            // none. For example, two lines on taxed invoices with surcharges 2 and 3 form one
            // group totalling 5, and a line on an untaxed invoice with surcharge 1 forms a
            // GstFreeTaxCode group totalling 1.
            return
                from paymentLine in PaymentRequest.Lines
                let invoice = this.Invoices.FirstOrDefault(invoice => invoice.UID == paymentLine.Sale.UID)
                where invoice != null
                let nonZeroGstTaxCodes = from line in invoice.Lines.OfType<IFinancialLineBase>().Where(line => line.TaxTransaction?.EffectiveTaxAmount > 0)
                                         let taxCode = GstTaxCodes.FirstOrDefault(tc => tc.Id == line.TaxTransaction.TaxCodeId)
                                         where taxCode != null
                                         select taxCode
                let maxGstTaxCode = nonZeroGstTaxCodes.OrderByDescending(x => x.Rate).FirstOrDefault() ?? GstFreeTaxCode
                let surchargeAmount = paymentLine.SurchargeAmount
                let amount = paymentLine.MerchantFeesAmount ?? 0
                let isAppliedSurchargeToInvoice = nonZeroGstTaxCodes.Any() && surchargeAmount > 0
                group (IsAppliedSurchargeToInvoice: isAppliedSurchargeToInvoice, MaxGstTaxCode: maxGstTaxCode, SurchargeAmount: surchargeAmount) by maxGstTaxCode.Code into grouped
                select new PaymentDetail
                {
                    // Every item in a group shares the same Code, so the first item's tax code
                    // stands for the whole group.
                    MaxGstTaxCode = grouped.First().MaxGstTaxCode,
                    HasSurchargeToGstInvoiceCase = grouped.Any(x => x.IsAppliedSurchargeToInvoice),
                    TotalSurchargeAmount = grouped.Sum(x => x.SurchargeAmount)
                };
        }

        /// <summary>
        /// Materialised once so both builder contexts share the same list; the finished cash
        /// payment becomes the container's merchant expense.
        /// </summary>
        public override void BuildPaymentContainer(IReceivePaymentContainer receivePaymentContainer)
        {
            var paymentFeeDetails = GetPaymentDetails().ToList();
            _transactionBuilder = new TransactionBuilder(this, paymentFeeDetails);
            receivePaymentContainer.MerchantExpense = CreateCashPaymentEventForSurchargeGstFlow();
        }

        /// <summary>
        /// Builds the event in three steps: the header, then negative surcharge lines, then one
        /// positive merchant fee line. Zero amounts are skipped by AddLine, so a payment with no
        /// surcharge ends up holding only the fee line.
        /// </summary>
        private ICashPaymentEvent CreateCashPaymentEventForSurchargeGstFlow()
        {
            return _transactionBuilder
                .CreateCashPaymentEvent(
                    context =>
                    {
                        // With group totals 5 and 1, the sum 6 is positive, so the memo is the
                        // surcharge text and the event id is "S"; with no surcharge it is the fee
                        // text and "F".
                        var hasSurchargeGstSeparate = context.PaymentDetails.Sum(x => x.TotalSurchargeAmount) > 0;
                        context.MemoPrefix = hasSurchargeGstSeparate ? "Online Payment Surcharge for invoice on" : "Online Payment Merchant Fees on";
                        context.EventIdSuffix = hasSurchargeGstSeparate ? "S" : "F";
                    })
                .AddCashPaymentLines(
                    context =>
                    {
                        // Each GST-coded group that has a surcharge on a taxable invoice gets its
                        // own line at that group's code. The line amount is negated, so the
                        // surcharge offsets the expense.
                        context
                            .PaymentDetails
                            .Where(group => group.MaxGstTaxCode != GstFreeTaxCode)
                            .Where(group => group.HasSurchargeToGstInvoiceCase)
                            .ForEach(
                                group =>
                                {
                                    _transactionBuilder.AddLine(context.BusinessEvent, group.MaxGstTaxCode, -group.TotalSurchargeAmount, OnlinePaymentPayerSurcharge);
                                });

                        // All GST-free groups without a taxable-invoice surcharge are merged into
                        // a single line, coded N-T when the company is not registered. With the
                        // example above, the GST-free total of 1 becomes a line of -1.
                        var taxCode = IsGstNotRegistered() ? DefaultNtTaxCode : GstFreeTaxCode;
                        var lineAmount = context
                                            .PaymentDetails
                                            .Where(group =>
                                                group.MaxGstTaxCode == GstFreeTaxCode &&
                                                !group.HasSurchargeToGstInvoiceCase).Sum(x => x.TotalSurchargeAmount);

                        _transactionBuilder.AddLine(context.BusinessEvent, taxCode, -lineAmount, OnlinePaymentPayerSurcharge);
                    })
                .AddCashPaymentLines(
                    context =>
                    {
                        // total merchant fee of all invoices should be added into only one line
                        var merchantFeeAmount = context.Request.Lines.Sum(line => line.MerchantFeesAmount ?? 0);
                        // Unlike the surcharge lines, the fee is coded with the default GST code
                        // unless the company is not registered.
                        var taxCode = IsGstNotRegistered() ? DefaultNtTaxCode : DefaultGstTaxCode;

                        var memoMerchantFee = context.PaymentDetails.Sum(x => x.TotalSurchargeAmount) > 0 ? OnlinePaymentTransactionFee : OnlinePaymentMerchantFees;
                        _transactionBuilder.AddLine(context.BusinessEvent, taxCode, merchantFeeAmount, memoMerchantFee);
                    })
                .BuildCashPaymentEvent();
        }

        /// <summary>
        /// Loads the BAS options on first use. Null options or a null frequency do not equal
        /// NotRegistered, so the company is then treated as registered.
        /// </summary>
        private bool IsGstNotRegistered()
        {
            if (_gstReportingFreq == null)
            {
                _gstReportingFreq = _basLinkOptionsService.GetBASLinkOptions()?.GSTReportingFreq;
            }
            return BASGSTReportinFreq.NotRegistered.Equals(_gstReportingFreq);
        }

        /// <summary>
        /// One per GST-code group from GetPaymentDetails; TotalSurchargeAmount sums the surcharges
        /// of all payment lines in the group.
        /// </summary>
        private class PaymentDetail
        {
            public ITaxCode MaxGstTaxCode { get; set; }
            public bool HasSurchargeToGstInvoiceCase { get; set; }
            public decimal TotalSurchargeAmount { get; set; }
        }

        /// <summary>
        /// Shared state between the builder and its callbacks. When a callback sets IsInstantiable
        /// to false, no event is created, so AddLine receives a null event and adds nothing, and
        /// the build step returns null.
        /// </summary>
        private class TransactionContext
        {
            public bool IsInstantiable { get; set; } = true;
            public string EventIdSuffix { get; set; }
            public string MemoPrefix { get; set; }
            public IBaseTransferEvent BusinessEvent { get; set; }
            public List<PaymentDetail> PaymentDetails { get; set; }
            public CustomerPaymentRecordWithDiscountsAndFees Request { get; set; }
        }

        /// <summary>
        /// Holds separate payment and receipt contexts that share one detail list and request; its
        /// methods return the builder so calls can be chained. A Create call must come before its
        /// line callbacks, because lines are attached to the context's BusinessEvent.
        /// </summary>
        private class TransactionBuilder
        {
            private readonly TransactionContext _cashPaymentContext;
            private readonly TransactionContext _cashReceiptContext;
            private readonly ICashPaymentService _cashPaymentService;
            private readonly ICashReceiptService _cashReceiptService;
            private readonly ICashPaymentServiceLocalTax _cashPaymentTaxService;
            private readonly ICashReceiptServiceLocalTax _cashReceiptTaxService;
            private readonly AuNetSettlementMethodService _settlementService;

            public TransactionBuilder(AuNetSettlementMethodService settlementService, List<PaymentDetail> paymentFeeDetails)
            {
                _settlementService = settlementService;
                _cashPaymentContext = new TransactionContext
                {
                    PaymentDetails = paymentFeeDetails,
                    Request = _settlementService.PaymentRequest,
                };

                _cashReceiptContext = new TransactionContext
                {
                    PaymentDetails = paymentFeeDetails,
                    Request = _settlementService.PaymentRequest,
                };

                _cashReceiptService = _settlementService.ApiCompanyFile.CreateService<ICashReceiptService>();
                _cashPaymentService = _settlementService.ApiCompanyFile.CreateService<ICashPaymentService>();
                _cashPaymentTaxService = _settlementService.ApiCompanyFile.CreateService<ICashPaymentServiceLocalTax>();
                _cashReceiptTaxService = _settlementService.ApiCompanyFile.CreateService<ICashReceiptServiceLocalTax>();
            }

            /// <summary>
            /// The callback runs first so that the event id suffix, memo prefix or IsInstantiable
            /// it sets are in place before being copied; EventId becomes the suffix alone.
            /// </summary>
            public TransactionBuilder CreateCashPaymentEvent(Action<TransactionContext> cashPaymentContext = null)
            {
                cashPaymentContext?.Invoke(_cashPaymentContext);

                if (!_cashPaymentContext.IsInstantiable)
                {
                    return this;
                }

                _cashPaymentContext.BusinessEvent = _cashPaymentService.GetNewItem() as ICashPaymentEvent;
                _cashPaymentContext.BusinessEvent.EventId = _cashPaymentContext.EventIdSuffix;
                _cashPaymentContext.BusinessEvent.Memo = _cashPaymentContext.MemoPrefix;
                // The event is drawn against the payment account held by the service context, and
                // its date has the time removed by GetDateOccurred.
                _cashPaymentContext.BusinessEvent.AccountId = _settlementService.Context.PaymentAccountId;
                _cashPaymentContext.BusinessEvent.DateOccurred = GetDateOccurred(_cashPaymentContext.Request.Date);
                _cashPaymentContext.BusinessEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                return this;
            }

            /// <summary>
            /// A zero amount adds no line. The new line is appended first and its index, Count
            /// minus 1, is then used to set its tax code and amount locally. Events that are
            /// neither cash payments nor cash receipts get no line.
            /// </summary>
            public void AddLine(IBaseTransferEvent businessEvent, ITaxCode taxCode, decimal currentLineAmount, string lineMemo)
            {
                if(currentLineAmount == 0)
                    return;

                if (businessEvent is ICashPaymentEvent cashPaymentEvent)
                {
                    var cashPaymentLine = _cashPaymentService.GetNewLine();
                    cashPaymentLine.AccountId = _settlementService._merchantExpenseAccountId;
                    cashPaymentLine.Description = lineMemo;
                    cashPaymentEvent.Lines.Add(cashPaymentLine);
                    var newCashPaymentLineIndex = cashPaymentEvent.Lines.Count() - 1;
                    _cashPaymentTaxService.SetTaxLocally(cashPaymentEvent, newCashPaymentLineIndex, taxCode, currentLineAmount, _settlementService.TaxCodeLookup.TaxCodes);
                    return;
                }

                if (businessEvent is ICashReceiptEvent cashReceiptEvent)
                {
                    var cashReceiptLine = _cashReceiptService.GetNewLine();
                    cashReceiptLine.AccountId = _settlementService._merchantExpenseAccountId;
                    cashReceiptLine.Description = lineMemo;
                    cashReceiptEvent.Lines.Add(cashReceiptLine);
                    var newCashReceiptLineIndex = cashReceiptEvent.Lines.Count() - 1;
                    _cashReceiptTaxService.SetTaxLocally(cashReceiptEvent, newCashReceiptLineIndex, taxCode, currentLineAmount, _settlementService.TaxCodeLookup.TaxCodes);
                }
            }

            /// <summary>
            /// Creates the receipt against the payment account and card from the service context,
            /// with a fixed memo and marked as created by the receivables invoice screen.
            /// </summary>
            public TransactionBuilder CreateCashReceiptEvent()
            {
                _cashReceiptContext.BusinessEvent = _cashReceiptService.GetNewItem() as ICashReceiptEvent;
                _cashReceiptContext.BusinessEvent.AccountId = _settlementService.Context.PaymentAccountId;
                _cashReceiptContext.BusinessEvent.CardId = _settlementService.Context.CardId;
                _cashReceiptContext.BusinessEvent.DateOccurred = GetDateOccurred(_settlementService.PaymentRequest.Date);
                _cashReceiptContext.BusinessEvent.Memo = "Online Payment Surcharge GST for taxable invoice";
                _cashReceiptContext.BusinessEvent.Properties.Add(EventPropertyKeys.CreatedByScreen, new PropertyObject(Screen.AccountsRecievableInvoice));
                _cashReceiptContext.BusinessEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                return this;
            }

            public TransactionBuilder AddCashPaymentLines(Action<TransactionContext> action)
            {
                action?.Invoke(_cashPaymentContext);
                return this;
            }

            public TransactionBuilder AddCashReceiptLines(Action<TransactionContext> action)
            {
                action?.Invoke(_cashReceiptContext);
                return this;
            }

            /// <summary>
            /// Returns null when no payment event was created; otherwise the request's
            /// PaymentSource string is first converted into the event's source option.
            /// </summary>
            public ICashPaymentEvent BuildCashPaymentEvent()
            {
                var builtObject = _cashPaymentContext.BusinessEvent as ICashPaymentEvent;
                if (builtObject != null)
                {
                    builtObject.CashPaymentEventSource = (TransactionSourceOption?)Converters.StringToEnum<TransactionSourceOption>()(_cashPaymentContext.Request.PaymentSource);
                }
                return builtObject;
            }

            /// <summary>
            /// Mirrors BuildCashPaymentEvent for the receipt context, returning null when no
            /// receipt event was created.
            /// </summary>
            public ICashReceiptEvent BuildCashReceiptEvent()
            {
                var builtObject = _cashReceiptContext.BusinessEvent as ICashReceiptEvent;
                if (builtObject != null)
                {
                    builtObject.CashReceiptEventSource = (TransactionSourceOption?)Converters.StringToEnum<TransactionSourceOption>()(_cashReceiptContext.Request.PaymentSource);
                }
                return builtObject;
            }

            /// <summary>
            /// Resets the kind to Unspecified and drops the time, so 14:30 on a given day becomes
            /// midnight of that same calendar day with no time zone attached.
            /// </summary>
            private DateTime GetDateOccurred(DateTime dateTime)
            {
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified).Date;
            }
        }
        #endregion Overrides
    }
}
