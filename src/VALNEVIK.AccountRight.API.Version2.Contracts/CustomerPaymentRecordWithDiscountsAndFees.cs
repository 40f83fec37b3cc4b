/*
 * Carries a customer payment to record against one customer, with a line per sale holding its
 * amount, discount, surcharge and merchant fees, plus an optional finance charge and foreign
 * currency. It implements the shared UID, deposit-to-account and multi-currency interfaces.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A customer payment to record, applied to sales with discounts, surcharges and merchant fees, and an optional finance charge.
    /// </summary>
    public class CustomerPaymentRecordWithDiscountsAndFees : BaseEntity2, IEntityUid, IDepositToAccount, IMultiCurrencyEvent
    {
        public Guid UID { get; set; }

        /// <summary>
        /// Nullable, unlike UID, so a payment may carry no transaction UID.
        /// </summary>
        public Guid? TransactionUID { get; set; }

        public string ReceiptNumber { get; set; }

        public DateTime Date { get; set; }

        public CustomerLink Customer { get; set; }

        public DepositTo DepositTo { get; set; }

        public AccountLink Account { get; set; }

        public string PaymentMethod { get; set; }

        public TransactionSource PaymentSource { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// This is a plain decimal, so it is 0 when left out; FinanceChargeCategory goes with it.
        /// </summary>
        public decimal FinanceCharge { get; set; }

        public CategoryLink FinanceChargeCategory { get; set; }

        public string SurchargeDescription { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        /// <summary>
        /// Nullable, so a payment may leave the exchange rate out.
        /// </summary>
        public decimal? CurrencyExchangeRate { get; set; }

        public List<CustomerPaymentRecordWithDiscountsAndFeesLine> Lines { get; set; }
    }
}
