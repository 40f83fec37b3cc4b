namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What recording a customer payment created: the payment, and the credit settlements, finance charge invoice, surcharge receipt and merchant fees spend it made.
    /// </summary>
    public class CustomerPaymentRecordWithDiscountsAndFeesResponse
    {
        public CustomerPaymentLink CustomerPayment { get; set; }

        public InvoiceLink[] DiscountAppliedInvoices { get; set; }

        public CreditSettlementLink[] CreditSettlements { get; set; }

        public InvoiceLink FinanceChargeInvoice { get; set; }

        public ReceiveMoneyTxnLink SurchargeReceiveMoney { get; set; }

        public MerchantFeesLink MerchantFees { get; set; }
    }
}
