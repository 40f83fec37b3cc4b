// Stand-in for Huxley's kinds of linked (default) accounts; the number is CompanyDefaultAccount.AccountIndex.
// The stand-in numbers the kinds its callers name in alphabetical order from 1.
namespace VALNEVIK.Huxley.API.Entities
{
    public enum DefaultAccountSettingType
    {
        AccountsReceivable = 1,
        ArDepositTaken = 2,
        AutoDepositAccount = 3,
        AutoDeposits = 4,
        CashReceiptsUseToDepositIn = 5,
        CurrentEarningsAccount = 6,
        DepositsCollected = 7,
        ElectronicPayments = 8,
        FinanceCharge = 9,
        LateChargesReceivable = 10,
        LiabilityAccountTrackingID = 11,
        LiabilityAccountTrackingPayables = 12,
        MerchantExpenseDefaultAccountId = 13,
        MerchantFeesExpense = 14,
        OnlinePaymentSurchargeMerchantFee = 15,
        PurchaseFreight = 16,
        Purchases = 17,
        SaleFreightAccount = 18,
        SaleFreightTaxAccounts = 19,
        SaleSaleFreight = 20,
        SalesOnlinePaymentMerchantExpenseAccountId = 21,
        SlipDefaultAccount = 22,
        UndepositedFunds = 23,
        UndepositedFundsDefaultAccountId = 24,
        UndepositedFundsLinkedAccount = 25,
        WagesExpenses = 26
    }
}
