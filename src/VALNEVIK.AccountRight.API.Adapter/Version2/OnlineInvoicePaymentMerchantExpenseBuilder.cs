/*
 * Builds an unsaved cash-payment event that books online-payment merchant fees as an expense.
 * CreateMerchantExpense resolves the default merchant-fees expense account, totals the fees from
 * payment lines whose sale is among the given invoices, and creates the event header. It then adds
 * one line on that account and has the local tax service apply the exempt tax code and amount to
 * that line. Both services are created from the company file in the constructor, so each builder
 * is bound to one company file.
 */
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class OnlineInvoicePaymentMerchantExpenseBuilder
    {
        private readonly ICommandContext _commandContext;
        private readonly ApiCompanyFile _apiCompanyFile;
        private readonly ICashPaymentServiceLocalTax _taxService;
        private readonly ICashPaymentService _cashPaymentService;

        public OnlineInvoicePaymentMerchantExpenseBuilder(ICommandContext commandContext, ApiCompanyFile apiCompanyFile)
        {
            _commandContext = commandContext;
            _apiCompanyFile = apiCompanyFile;
            _taxService = apiCompanyFile.CreateService<ICashPaymentServiceLocalTax>();
            _cashPaymentService = apiCompanyFile.CreateService<ICashPaymentService>();
        }

        public ICashPaymentEvent CreateMerchantExpense(CustomerPaymentRecordWithDiscountsAndFees apiEntity, IList<ISaleEvent> invoices, ITaxCode exemptGstTaxCode, Nullable<int> paymentAccountId, TransactionSourceOption? transactionSource)
        {
            // May be null when no default account is returned. It is assigned to the line
            // unchanged.
            int? merchantExpenseLinkedAccountId = GetExpenseForMerchantFeesLinkedAccountId();

            // Example: two matching lines with fees 5.00 and surcharge 1.50, and fees 3.00 and
            // surcharge 0, give 3.50 + 3.00 = 6.50. No matching lines gives 0.
            decimal merchantExpenseAmount = GetMerchantExpenseAmount(invoices, apiEntity.Lines);

            var merchantExpense = GenerateMerchantExpenseEvent(apiEntity, paymentAccountId);
            var merchantExpenseLine = _cashPaymentService.GetNewLine();
            merchantExpenseLine.AccountId = merchantExpenseLinkedAccountId;
            merchantExpenseLine.Description = "Online Payment Merchant Fees";
            merchantExpense.Lines.Add(merchantExpenseLine);
            merchantExpense.CashPaymentEventSource = transactionSource;

            var taxCodeLookup = new TaxCodeLookup(_apiCompanyFile);
            // Count() - 1 indexes the last line, which is the one just added. The fee amount is
            // passed here for the tax service to apply rather than set on the line directly.
            _taxService.SetTaxLocally(merchantExpense, merchantExpense.Lines.Count() - 1, exemptGstTaxCode, merchantExpenseAmount, taxCodeLookup.TaxCodes);

            return merchantExpense;
        }

        public int? GetExpenseForMerchantFeesLinkedAccountId()
        {
            return _commandContext.DefaultAccountHelper.GetDefaultAccountId(_apiCompanyFile, DefaultAccountSettingType.MerchantFeesExpense);
        }

        private decimal GetMerchantExpenseAmount(IEnumerable<ISaleEvent> invoices, IEnumerable<CustomerPaymentRecordWithDiscountsAndFeesLine> paymentLines)
        {
            // A null MerchantFeesAmount makes the lifted "> 0" comparison false, so such lines are
            // dropped before .Value is read. The invoice match is a linear scan for each line.
            return paymentLines
            .Where(paymentLine => paymentLine.MerchantFeesAmount > 0 && invoices.Any(i => i.UID == paymentLine.Sale.UID))
            .Select(paymentLine => paymentLine.MerchantFeesAmount.Value - paymentLine.SurchargeAmount)
            .Sum();
        }

        /// <summary>
        /// The event's AccountId is the account the payment is made from, not the expense account,
        /// which sits on the line.
        /// </summary>
        private ICashPaymentEvent GenerateMerchantExpenseEvent(CustomerPaymentRecordWithDiscountsAndFees apiEntity, int? paymentAccountId)
        {
            var merchantExpense = _cashPaymentService.GetNewItem();
            merchantExpense.AccountId = paymentAccountId;
            merchantExpense.DateOccurred = GetDateOccurred(apiEntity.Date);
            merchantExpense.Memo = $"Online Payment Merchant Fees on";
            merchantExpense.EventId = "F";
            merchantExpense.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
            return merchantExpense;
        }

        private DateTime GetDateOccurred(DateTime dateTime)
        {
            // Only the date part is kept, and the kind is reset without any time-zone conversion.
            // A UTC value at 23:30 becomes midnight on the same calendar date.
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified).Date;
        }
    }
}
