// Stand-in for Huxley's containers of customer payments: a receive payment with the discounts, finance charge, surcharge
// and merchant fees recorded with it; a credit settlement (apply to sale); a refund of online payments with the
// reversals of their surcharges and merchant fees; a bank deposit of undeposited funds; and their container services.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class ReceivePaymentContainer : IReceivePaymentContainer
    {
        public IReceivePaymentEvent ReceivePayment { get; set; }

        public Dictionary<ISaleEvent, KeyValuePair<int, bool>> SaleDiscount { get; set; }

        public string SettleMemoText { get; set; }

        public string CardName { get; set; }

        public string BUSINESSEVENTPROPERTY_CREATEDBYSCREEN { get; set; }

        public ISaleEvent financeCharge { get; set; }

        public ICashReceiptEvent Surcharge { get; set; }

        public ICashPaymentEvent MerchantExpense { get; set; }
    }

    public class ApplyToSaleContainer : IApplyToSaleContainer
    {
        public ISettleSaleReturnEvent SettleSaleReturnEvent { get; set; }
    }

    public class CustomerRefundContainer : ICustomerRefundContainer
    {
        public IPayRefundEvent PayRefund { get; set; }

        public IEnumerable<ICashReceiptEvent> CashReceipts { get; set; }

        public IEnumerable<ICashPaymentEvent> CashPayments { get; set; }
    }

    public class PrepareBankDepositContainer : IPrepareBankDepositContainer
    {
        public ICashReceiptEvent CashReceipt { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// A receive payment to save with what goes with it: SaleDiscount maps each discount (a credit sale) to the record id of
    /// the sale (false) or order (true) it is settled against, with SettleMemoText ("{0}: Credit from {1}": card name,
    /// discount number) as the settlement's memo; financeCharge is a sale the payment's line with SaleEventId 0 pays;
    /// Surcharge and MerchantExpense are a cash receipt and a cash payment recorded with the payment.
    /// </summary>
    public interface IReceivePaymentContainer
    {
        IReceivePaymentEvent ReceivePayment { get; set; }

        Dictionary<ISaleEvent, KeyValuePair<int, bool>> SaleDiscount { get; set; }

        string SettleMemoText { get; set; }

        string CardName { get; set; }

        string BUSINESSEVENTPROPERTY_CREATEDBYSCREEN { get; set; }

        ISaleEvent financeCharge { get; set; }

        ICashReceiptEvent Surcharge { get; set; }

        ICashPaymentEvent MerchantExpense { get; set; }
    }

    /// <summary>What saving a receive payment container saved.</summary>
    public interface IReceivePaymentContainerResult
    {
        int? SavedReceivePaymentId { get; }

        string SavedReceivePaymentEventId { get; }

        /// <summary>The discounts and the finance charge saved (sales to print); null for none.</summary>
        IEnumerable<int> ListOfSaleEventToPrint { get; }

        int? SurchargeCashReceiptEventId { get; }

        int? MerchantExpenseEventId { get; }
    }

    public interface IReceivePaymentContainerService
    {
        /// <summary>Saves the container's events in one transaction (all or none).</summary>
        void ProcessContainerRecPayment(IReceivePaymentContainer container, out IReceivePaymentContainerResult result);
    }

    public interface IApplyToSaleContainer
    {
        ISettleSaleReturnEvent SettleSaleReturnEvent { get; set; }
    }

    public interface IApplyToSaleContainerService
    {
        /// <summary>Saves the container's settlement; the container then holds it as saved.</summary>
        void ProcessContainer(IApplyToSaleContainer container);
    }

    public interface ICustomerRefundContainer
    {
        IPayRefundEvent PayRefund { get; set; }

        IEnumerable<ICashReceiptEvent> CashReceipts { get; set; }

        IEnumerable<ICashPaymentEvent> CashPayments { get; set; }
    }

    public interface ICustomerRefundContainerService : IObjectContainerBusinessService<ICustomerRefundContainer>
    {
        /// <summary>Saves the refund and the cash receipts and payments in one transaction; the container then holds them as saved.</summary>
        void ProcessContainer(ICustomerRefundContainer container);
    }

    public interface IPrepareBankDepositContainer
    {
        /// <summary>The deposit: a new cash receipt into the bank whose lines are bank deposit lines.</summary>
        ICashReceiptEvent CashReceipt { get; }
    }

    public interface IPrepareBankDepositContainerService : IObjectContainerBusinessService<IPrepareBankDepositContainer>
    {
        /// <summary>Saves the deposit; the container then holds it as saved.</summary>
        void ProcessContainer(IPrepareBankDepositContainer container);
    }
}
