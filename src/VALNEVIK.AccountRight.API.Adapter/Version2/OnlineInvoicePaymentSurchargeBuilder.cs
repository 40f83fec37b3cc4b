/*
 * Builds receive-money events that record online invoice payment surcharges and merchant fees, in
 * a net and a gross settlement flow. The net flow groups invoices by their highest-rate taxable
 * GST code, adds one tax-coded surcharge line per group, cancels the event total with a balancing
 * line, then posts the merchant fee adjusted by the surcharge and the tax. The gross flow splits
 * surcharges into GST-applicable and non-GST totals on the default surcharge account, with the
 * event marked tax-inclusive. Every line is added to the event before its tax is set, because tax
 * is set by the index of the last line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.Utilities;
using V2 = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class OnlineInvoicePaymentSurchargeBuilder
    {
        /// <summary>
        /// Used only to read the default surcharge account in GetSurchargeLinkedAccountId.
        /// </summary>
        private readonly ICommandContext _commandContext;
        private readonly ApiCompanyFile _apiCompanyFile;
        private readonly ICashReceiptServiceLocalTax _taxService;
        private readonly ICashReceiptService _cashReceiptService;

        /// <summary>
        /// Both services are created from the company file here and reused for every line the
        /// builder adds.
        /// </summary>
        public OnlineInvoicePaymentSurchargeBuilder(ICommandContext commandContext, ApiCompanyFile apiCompanyFile)
        {
            _commandContext = commandContext;
            _apiCompanyFile = apiCompanyFile;
            _taxService = apiCompanyFile.CreateService<ICashReceiptServiceLocalTax>();
            _cashReceiptService = apiCompanyFile.CreateService<ICashReceiptService>();
        }

        /// <summary>
        /// The three Record steps must run in this order: the balancing line reads the event Amount
        /// left by the GST lines, and the merchant line reads the tax left by both. Surcharges on
        /// invoices with no taxable GST line get no GST line here but still count in the merchant
        /// fee step.
        /// </summary>
        public ICashReceiptEvent CreateSurchargeForNetSettlementFlow(V2.CustomerPaymentRecordWithDiscountsAndFees apiEntity,
            IList<ISaleEvent> invoices, int? paymentAccountId, int? cardId, IList<ITaxCode> gstTaxCodes,
            ITaxCode gstExemptOrFreeTaxCode, int? merchantExpenseAccountId, TransactionSourceOption? transactionSource)
        {
            var receiveMoneyEvent = GenerateReceiveMoneyEvent(apiEntity, paymentAccountId, cardId, false);
            // Replaces the surcharge description that GenerateReceiveMoneyEvent set as the memo.
            receiveMoneyEvent.Memo = "Online Payment Surcharge GST for taxable invoice";
            receiveMoneyEvent.CashReceiptEventSource = transactionSource;

            var taxCodeLookup = new TaxCodeLookup(_apiCompanyFile);

            var gstApplicableInvoiceLookup = GenerateGstCodeOnSurchargeLookUp(invoices, gstTaxCodes);

            RecordGstInclusiveSurchargeLinesBasedOnGstCodes(receiveMoneyEvent, apiEntity.Lines, merchantExpenseAccountId,
                gstApplicableInvoiceLookup, taxCodeLookup);

            RecordTotalGstExclusiveSurchargeLineForBalancing(receiveMoneyEvent, merchantExpenseAccountId,
                gstExemptOrFreeTaxCode, taxCodeLookup);

            RecordMerchantExpenseLine(receiveMoneyEvent, apiEntity.Lines, merchantExpenseAccountId, gstExemptOrFreeTaxCode,
                taxCodeLookup);

            return receiveMoneyEvent;
        }

        /// <summary>
        /// Unlike the net flow, the surcharge goes to the default surcharge account rather than the
        /// merchant expense account, and no merchant fee line is written.
        /// </summary>
        public ICashReceiptEvent CreateSurchargeForGrossSettlementFlow(V2.CustomerPaymentRecordWithDiscountsAndFees apiEntity,
            IDictionary<Guid?, bool> gstApplicableInvoiceLookup, int? paymentAccountId, int? cardId, IList<ITaxCode> gstTaxCodes,
            ITaxCode gstExemptOrFreeTaxCode)
        {
            var surchargeDetails = GetSurchargePaymentDetails(apiEntity.Lines, gstApplicableInvoiceLookup);

            var receiveMoneyEvent = GenerateReceiveMoneyEvent(apiEntity, paymentAccountId, cardId, true);

            // Picks the code with the lowest Id; when gstTaxCodes is empty this is null.
            var gstTaxCode = gstTaxCodes.OrderBy(tc => tc.Id).FirstOrDefault();

            var taxCodeLookup = new TaxCodeLookup(_apiCompanyFile);

            var linkedAccountId = GetSurchargeLinkedAccountId();

            // Each line is added only when its total is positive, so an event with no surcharge
            // comes back with no lines.
            if (surchargeDetails.TotalSurchargeWithGst > 0.0m)
            {
                var surchargeLine = _cashReceiptService.GetNewLine();
                surchargeLine.AccountId = linkedAccountId;
                surchargeLine.Description = "Payment Surcharge on GST applicable Sale Invoices";

                receiveMoneyEvent.Lines.Add(surchargeLine);

                // Count() - 1 points at the line just added, so the add above must come first.
                _taxService.SetTaxLocally(receiveMoneyEvent, receiveMoneyEvent.Lines.Count() - 1, gstTaxCode, surchargeDetails.TotalSurchargeWithGst, taxCodeLookup.TaxCodes);
            }

            if (surchargeDetails.TotalSurchargeWithoutGst > 0.0m)
            {
                var surchargeLine = _cashReceiptService.GetNewLine();
                surchargeLine.AccountId = linkedAccountId;
                surchargeLine.Description = "Payment Surcharge for Non GST applicable Sale Invoices";

                receiveMoneyEvent.Lines.Add(surchargeLine);

                _taxService.SetTaxLocally(receiveMoneyEvent, receiveMoneyEvent.Lines.Count() - 1, gstExemptOrFreeTaxCode, surchargeDetails.TotalSurchargeWithoutGst, taxCodeLookup.TaxCodes);
            }

            return receiveMoneyEvent;
        }

        /// <summary>
        /// A payment line whose invoice is missing from the lookup gets a default pair whose Value
        /// is false, so its surcharge counts as without GST. For example, 3.00 on a GST invoice and
        /// 2.00 on an unlisted invoice give 3.00 with GST and 2.00 without; lines with zero or
        /// negative surcharge are skipped.
        /// </summary>
        public SurchargeDetails GetSurchargePaymentDetails(IEnumerable<V2.CustomerPaymentRecordWithDiscountsAndFeesLine> paymentLines, IDictionary<Guid?, bool> gstApplicableInvoiceLookup)
        {
            var totalSurchargeWithGst = 0.0m;
            var totalSurchargeWithoutGst = 0.0m;

            paymentLines.Where(paymentLine => paymentLine.SurchargeAmount > 0.0m).ForEach(paymentLine =>
            {
                var lookupResult =
                    gstApplicableInvoiceLookup.FirstOrDefault(i => i.Key != null && i.Key == paymentLine.Sale.UID);

                if (lookupResult.Value)
                {
                    totalSurchargeWithGst += paymentLine.SurchargeAmount;
                }
                else
                {
                    totalSurchargeWithoutGst += paymentLine.SurchargeAmount;
                }
            });

            return new SurchargeDetails(totalSurchargeWithGst, totalSurchargeWithoutGst);
        }

        /// <summary>
        /// Posts the merchant fee less the part of the surcharge left after tax, as a negative
        /// exempt-coded amount. With fees 5.00, surcharges 11.00 and event tax 1.00, final is 5.00
        /// - (11.00 - 1.00) = -5.00, so the line is set to 5.00.
        /// </summary>
        private void RecordMerchantExpenseLine(ICashReceiptEvent receiveMoneyEvent, IEnumerable<V2.CustomerPaymentRecordWithDiscountsAndFeesLine> paymentLines,
            int? merchantExpenseAccountId, ITaxCode gstExemptOrFreeTaxCode, TaxCodeLookup taxCodeLookup)
        {
            var merchantFeeLine = _cashReceiptService.GetNewLine();
            merchantFeeLine.AccountId = merchantExpenseAccountId;
            merchantFeeLine.Description = "Online Payment Merchant Fee";
            receiveMoneyEvent.Lines.Add(merchantFeeLine);

            // Missing fee amounts are skipped by Sum, and a null total becomes zero.
            var totalMerchantFee = paymentLines.Sum(line => line.MerchantFeesAmount).GetValueOrDefault();
            var totalSurcharge = paymentLines.Sum(line => line.SurchargeAmount);
            // Read after the GST and balancing lines, so it holds the tax those lines produced.
            var receiveMoneyEventEffectiveTaxAmount = receiveMoneyEvent.EffectiveTaxAmount.Value;
            var finalMerchantFeeAmount = totalMerchantFee - (totalSurcharge - receiveMoneyEventEffectiveTaxAmount);

            _taxService.SetTaxLocally(receiveMoneyEvent, receiveMoneyEvent.Lines.Count() - 1, gstExemptOrFreeTaxCode,
                -finalMerchantFeeAmount, taxCodeLookup.TaxCodes);
        }

        /// <summary>
        /// Negates the event total built so far, so with the GST surcharge lines summing to 11.00
        /// this line is set to -11.00.
        /// </summary>
        private void RecordTotalGstExclusiveSurchargeLineForBalancing(ICashReceiptEvent receiveMoneyEvent,
            int? merchantExpenseAccountId, ITaxCode gstExemptOrFreeTaxCode, TaxCodeLookup taxCodeLookup)
        {
            var gstExclusiveSurchargePayerLine = _cashReceiptService.GetNewLine();
            gstExclusiveSurchargePayerLine.AccountId = merchantExpenseAccountId;
            gstExclusiveSurchargePayerLine.Description = "Online Payment Payer Surcharge";
            receiveMoneyEvent.Lines.Add(gstExclusiveSurchargePayerLine);

            var billedSurcharge = receiveMoneyEvent.Amount.Value;

            _taxService.SetTaxLocally(receiveMoneyEvent, receiveMoneyEvent.Lines.Count() - 1, gstExemptOrFreeTaxCode,
                -billedSurcharge, taxCodeLookup.TaxCodes);
        }

        private void RecordGstInclusiveSurchargeLinesBasedOnGstCodes(ICashReceiptEvent receiveMoneyEvent,
            IEnumerable<V2.CustomerPaymentRecordWithDiscountsAndFeesLine> paymentLines, int? merchantExpenseAccountId,
            IDictionary<ITaxCode, List<Guid?>> gstCodeOnSurchargeLookup, TaxCodeLookup taxCodeLookup)
        {
            foreach (var currentGstCode in gstCodeOnSurchargeLookup.Keys)
            {
                // Surcharge is summed only over payment lines whose sale UID was grouped under
                // this code, so each invoice's surcharge lands in at most one group.
                var surcharge = paymentLines.Where(line => gstCodeOnSurchargeLookup[currentGstCode].Contains(line.Sale.UID))
                    .Sum(line => line.SurchargeAmount);
                // Codes whose invoices carry no positive surcharge add no line.
                if (surcharge <= 0.0m) continue;
                var surchargePercentageFeeLine = _cashReceiptService.GetNewLine();
                surchargePercentageFeeLine.AccountId = merchantExpenseAccountId;
                surchargePercentageFeeLine.Description = "Online Payment Percentage Fee";
                receiveMoneyEvent.Lines.Add(surchargePercentageFeeLine);

                _taxService.SetTaxLocally(receiveMoneyEvent, receiveMoneyEvent.Lines.Count() - 1,
                    currentGstCode, surcharge, taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// Maps each taxable GST code to the invoices it applies to. Only lines with positive
        /// effective tax whose code is in gstTaxCodes and is taxable on purchases and sales count,
        /// and the highest rate wins, so an invoice with 10% and 5% lines goes under the 10% code.
        /// </summary>
        private IDictionary<ITaxCode, List<Guid?>> GenerateGstCodeOnSurchargeLookUp(IList<ISaleEvent> invoices, IList<ITaxCode> gstTaxCodes)
        {
            var gstApplicableInvoiceLookup = new Dictionary<ITaxCode, List<Guid?>>();
            foreach (var saleEvent in invoices)
            {
                var gstLine = saleEvent.Lines.OfType<IFinancialLineBase>()
                    .Where(line => line.TaxTransaction?.EffectiveTaxAmount.Value > 0.0m)
                    .ToList()
                    .Join(gstTaxCodes, l => l.TaxTransaction?.TaxCodeId, t => t.Id, (l, t) => new { l, t })
                    .Where(a => a.t.CodeType == TaxCodeType.TaxableOnPurchasesAndSales).OrderByDescending(a => a.t.Rate)
                    .Select(a => a.t).FirstOrDefault();
                // Invoices with no such line are left out of the map.
                if (gstLine == null) continue;
                if (gstApplicableInvoiceLookup.ContainsKey(gstLine))
                {
                    gstApplicableInvoiceLookup[gstLine].Add(saleEvent.UID);
                }
                else
                {
                    gstApplicableInvoiceLookup.Add(gstLine, new List<Guid?> { saleEvent.UID });
                }
            }

            return gstApplicableInvoiceLookup;
        }

        private int? GetSurchargeLinkedAccountId()
        {
            return _commandContext.DefaultAccountHelper.GetDefaultAccountId(_apiCompanyFile,
                DefaultAccountSettingType.OnlinePaymentSurchargeMerchantFee);
        }

        /// <summary>
        /// The flag is stored as the tax-inclusive-on-screen property: false for the net flow, true
        /// for the gross flow.
        /// </summary>
        private ICashReceiptEvent GenerateReceiveMoneyEvent(V2.CustomerPaymentRecordWithDiscountsAndFees apiEntity,
            int? paymentAccountId, int? cardId, bool isGrossSettlementFlow)
        {
            var receiveMoneyEvent = _cashReceiptService.GetNewItem();
            receiveMoneyEvent.AccountId = paymentAccountId;
            receiveMoneyEvent.CardId = cardId;
            receiveMoneyEvent.DateOccurred = GetDateOccurred(apiEntity.Date);
            receiveMoneyEvent.Memo = apiEntity.SurchargeDescription;
            receiveMoneyEvent.Properties.Add(EventPropertyKeys.CreatedByScreen,
                new PropertyObject(ScreenType.APIReceiveSalesPayment));
            receiveMoneyEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen,
                new PropertyObject(isGrossSettlementFlow));
            return receiveMoneyEvent;
        }

        private DateTime GetDateOccurred(DateTime dateTime)
        {
            // Drops the time and the kind, so a value at 14:30 becomes midnight of the same day
            // with an unspecified kind.
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified).Date;
        }

        /// <summary>
        /// Holds the two totals from GetSurchargePaymentDetails; the setters are private, so they
        /// are fixed once built.
        /// </summary>
        public class SurchargeDetails
        {
            public SurchargeDetails(decimal totalSurchargeWithGst, decimal totalSurchargeWithoutGst)
            {
                TotalSurchargeWithGst = totalSurchargeWithGst;
                TotalSurchargeWithoutGst = totalSurchargeWithoutGst;
            }

            public decimal TotalSurchargeWithGst { get; private set; }

            public decimal TotalSurchargeWithoutGst { get; private set; }
        }
    }
}
