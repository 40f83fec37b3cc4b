// Stand-in for Huxley's containers of supplier payments: a pay bill with the discounts taken and the finance charge
// recorded with it, and a debit settlement (apply to purchase); and their container services.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class PayBillContainer : IPayBillContainer
    {
        public IPayBillEvent PayBill { get; set; }

        public Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> DiscountList { get; set; }

        public KeyValuePair<string, PropertyObject> DiscountCreatedByScreen { get; set; }

        public KeyValuePair<string, PropertyObject> CreatedByScreen { get; set; }

        public KeyValuePair<string, PropertyObject> IsTaxInclusiveOnScreen { get; set; }

        public string TransactionsAutoIncrement { get; set; }

        public DateTime DateOccured { get; set; }

        public bool isFinanceChargeRequired { get; set; }

        public int? AccountId { get; set; }

        public string CardName { get; set; }

        public string Memo { get; set; }

        public decimal LineAmount { get; set; }

        public int LineAccountId { get; set; }
    }

    public class ApplyToPurchaseContainer : IApplyToPurchaseContainer
    {
        public ISettlePurchaseReturnEvent SettleEvent { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// A pay bill to save with what goes with it: DiscountList maps the record id of each bill or purchase order a discount
    /// is taken on to the discount (tax inclusive) and the kind of purchase, each made a debit note (dated DateOccured, with
    /// the DiscountCreatedByScreen and IsTaxInclusiveOnScreen properties) settled against it; when isFinanceChargeRequired,
    /// the finance charge is a bill of LineAmount to LineAccountId (owed in AccountId, with Memo) that the pay bill's line
    /// with PurchaseEventId 0 pays.
    /// </summary>
    public interface IPayBillContainer
    {
        IPayBillEvent PayBill { get; set; }

        Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> DiscountList { get; set; }

        KeyValuePair<string, PropertyObject> DiscountCreatedByScreen { get; set; }

        KeyValuePair<string, PropertyObject> CreatedByScreen { get; set; }

        KeyValuePair<string, PropertyObject> IsTaxInclusiveOnScreen { get; set; }

        string TransactionsAutoIncrement { get; set; }

        DateTime DateOccured { get; set; }

        bool isFinanceChargeRequired { get; set; }

        int? AccountId { get; set; }

        string CardName { get; set; }

        string Memo { get; set; }

        decimal LineAmount { get; set; }

        int LineAccountId { get; set; }
    }

    public interface IPayBillContainerService
    {
        /// <summary>Saves the container's events in one transaction (all or none); result holds them as saved.</summary>
        void ProcessContainerPayBill(IPayBillContainer container, out IPayBillContainer result);

        /// <summary>Saves the container as ProcessContainerPayBill does; returns the container as saved.</summary>
        object Update(IPayBillContainer container);
    }

    public interface IApplyToPurchaseContainer
    {
        ISettlePurchaseReturnEvent SettleEvent { get; set; }
    }

    public interface IApplyToPurchaseContainerService
    {
        /// <summary>Saves the container's settlement; result holds it as saved.</summary>
        void ProcessContainerApplyToPurchase(IApplyToPurchaseContainer container, out IApplyToPurchaseContainer result);
    }
}
