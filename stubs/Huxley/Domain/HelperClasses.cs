// Stand-in for Huxley's generated LLBLGen field classes (XxxFields); XxxFields.Yyy is a new field of entity Xxx each time.
using System.Runtime.CompilerServices;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses
{
    public static class AccountFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 AccountNumber => F();
        public static EntityField2 AccountName => F();
        public static EntityField2 AccountDescription => F();
        public static EntityField2 AcctType => F();
        public static EntityField2 SubAcctType => F();
        public static EntityField2 ChartLevel => F();
        public static EntityField2 ConversionOpeningBalance => F();
        public static EntityField2 IsHeader => F();
        public static EntityField2 IsVisible => F();
        public static EntityField2 ParentPtr => F();
        public static EntityField2 TaxCodeRecordId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountEntity));
    }

    public static class AccountBalanceFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 AccountRecordId => F();
        public static EntityField2 CurrentBalance => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountBalanceEntity));
    }

    public static class AccountBankDetailFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 AccountRecordId => F();
        public static EntityField2 BankingDetailRecordId => F();
        public static EntityField2 BankCode => F();
        public static EntityField2 CompanyTradingName => F();
        public static EntityField2 CreateBankFile => F();
        public static EntityField2 DirectEntryUserId => F();
        public static EntityField2 IncludeSelfBalancingTransaction => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountBankDetailEntity));
    }

    public static class AccountRegisterFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 Year => F();
        public static EntityField2 Month => F();
        public static EntityField2 Activity => F();
        public static EntityField2 Adjustment => F();
        public static EntityField2 Activity13Period => F();
        public static EntityField2 Adjustment13Period => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountRegisterEntity));
    }

    public static class AccountingPropertyFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ConvertDate => F();
        public static EntityField2 CurrentFiscalYear => F();
        public static EntityField2 LastFiscalMonth => F();
        public static EntityField2 LastRolloverDate => F();
        public static EntityField2 NumberPeriods => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountingPropertyEntity));
    }

    public static class AddressFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Street => F();
        public static EntityField2 City => F();
        public static EntityField2 State => F();
        public static EntityField2 PostalCode => F();
        public static EntityField2 Country => F();
        public static EntityField2 Phone01 => F();
        public static EntityField2 Phone02 => F();
        public static EntityField2 Phone03 => F();
        public static EntityField2 Fax => F();
        public static EntityField2 Email => F();
        public static EntityField2 WebAddress => F();
        public static EntityField2 ContactName => F();
        public static EntityField2 Salutation => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AddressEntity));
    }

    public static class BankingDetailFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 AccountName => F();
        public static EntityField2 AccountNumber => F();
        public static EntityField2 AbaaccountNumber => F();
        public static EntityField2 BankNumber => F();
        public static EntityField2 Detail1 => F();
        public static EntityField2 Detail2 => F();
        public static EntityField2 Detail3 => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(BankingDetailEntity));
    }

    public static class BusinessEventFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Type => F();
        public static EntityField2 Description => F();
        public static EntityField2 DateOccurred => F();
        public static EntityField2 DateOccurredIs13Period => F();
        public static EntityField2 Memo => F();
        public static EntityField2 CategoryId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(BusinessEventEntity));
    }

    public static class BusinessEventLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ParentId => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 IsCredit => F();
        public static EntityField2 Amount => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(BusinessEventLineEntity));
    }

    public static class CardFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 CardIdentifier => F();
        public static EntityField2 CardType => F();
        public static EntityField2 CompanyName => F();
        public static EntityField2 Name => F();
        public static EntityField2 Name2 => F();
        public static EntityField2 IsIndividual => F();
        public static EntityField2 IsVisible => F();
        public static EntityField2 Notes => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardEntity));
    }

    public static class CardAddressFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 CardRecordId => F();
        public static EntityField2 AddressRecordId => F();
        public static EntityField2 AddressIndex => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardAddressEntity));
    }

    public static class CardBalanceAndHistoryFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 CardId => F();
        public static EntityField2 CurrentBalance => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardBalanceAndHistoryEntity));
    }

    public static class CardCustomFieldValueFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 CardRecordId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardCustomFieldValueEntity));
    }

    public static class CardCustomListValueFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 CardRecordId => F();
        public static EntityField2 CustomListValueId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardCustomListValueEntity));
    }

    public static class CardTagMappingFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 CardRecordId => F();
        public static EntityField2 TagRecordId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardTagMappingEntity));
    }

    public static class CategoryFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 CategoryNumber => F();
        public static EntityField2 CategoryName => F();
        public static EntityField2 CategoryDescription => F();
        public static EntityField2 IsInactive => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CategoryEntity));
    }

    public static class CommentFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CommentEntity));
    }

    public static class CompanyDefaultAccountFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 AccountIndex => F();
        public static EntityField2 IsNeeded => F();
        public static EntityField2 AccountRecordId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CompanyDefaultAccountEntity));
    }

    public static class CustomListFields
    {
        public static EntityField2 RecordId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CustomListEntity));
    }

    public static class CustomListValueFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 CustomListRecordId => F();
        public static EntityField2 Value => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CustomListValueEntity));
    }

    public static class CustomerSellingDetailFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 CustomerId => F();
        public static EntityField2 Abnnumber => F();
        public static EntityField2 Abnbranch => F();
        public static EntityField2 BillingRate => F();
        public static EntityField2 CreditLimit => F();
        public static EntityField2 IsOnHold => F();
        public static EntityField2 Memo => F();
        public static EntityField2 VolumeDiscount => F();
        public static EntityField2 UseCustomerTaxCode => F();
        public static EntityField2 InvoiceLayoutType => F();
        public static EntityField2 PrintedForm => F();
        public static EntityField2 TaxIdNumber => F();
        public static EntityField2 PriceLevelId => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 FreightTaxCodeId => F();
        public static EntityField2 IncomeAccountId => F();
        public static EntityField2 CommentId => F();
        public static EntityField2 ShippingMethodId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CustomerSellingDetailEntity));
    }

    public static class EmployeePayrollDetailFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 EmployeeId => F();
        public static EntityField2 DateOfBirth => F();
        public static EntityField2 Gender => F();
        public static EntityField2 StartDate => F();
        public static EntityField2 EmploymentBasis => F();
        public static EntityField2 EmploymentCategory => F();
        public static EntityField2 EmploymentStatus => F();
        public static EntityField2 EmploymentClassificationId => F();
        public static EntityField2 PaySlipDelivery => F();
        public static EntityField2 PaySlipEmail => F();
        public static EntityField2 AnnualSalary => F();
        public static EntityField2 HourlyRate => F();
        public static EntityField2 PayFrequency => F();
        public static EntityField2 WeeklyPayPeriodHours => F();
        public static EntityField2 SuperannuationFundMembershipNumber => F();
        public static EntityField2 TaxFileNumber => F();
        public static EntityField2 WithholdingVariationRate => F();
        public static EntityField2 TotalRebates => F();
        public static EntityField2 ExtraTax => F();
        public static EntityField2 BillingRate => F();
        public static EntityField2 CostPerHour => F();
        public static EntityField2 Memo => F();
        public static EntityField2 IsReportable => F();
        public static EntityField2 Abnnumber => F();
        public static EntityField2 WagesExpenseAccountId => F();
        public static EntityField2 SuperannuationFundId => F();
        public static EntityField2 TaxTableId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EmployeePayrollDetailEntity));
    }

    public static class JobFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Identifier => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(JobEntity));
    }

    public static class JournalLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 JournalTransactionRecordId => F();
        public static EntityField2 AccountRecordId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 Amount => F();
        public static EntityField2 IsCredit => F();
        public static EntityField2 Description => F();
        public static EntityField2 Cleared => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(JournalLineEntity));
    }

    public static class JournalTransactionFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 JournalType => F();
        public static EntityField2 DateOccurred => F();
        public static EntityField2 DatePosted => F();
        public static EntityField2 Description => F();
        public static EntityField2 BusinessEventId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(JournalTransactionEntity));
    }

    public static class PriceLevelFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Name => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PriceLevelEntity));
    }

    public static class ShippingMethodFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ShippingMethodEntity));
    }

    public static class SuperannuationFundFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SuperannuationFundEntity));
    }

    public static class SupplierBuyingDetailFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 SupplierId => F();
        public static EntityField2 Abnnumber => F();
        public static EntityField2 Abnbranch => F();
        public static EntityField2 BillingRate => F();
        public static EntityField2 CreditLimit => F();
        public static EntityField2 VolumeDiscount => F();
        public static EntityField2 UseSupplierTaxCode => F();
        public static EntityField2 Memo => F();
        public static EntityField2 PurchaseLayoutType => F();
        public static EntityField2 PrintedForm => F();
        public static EntityField2 TaxIdNumber => F();
        public static EntityField2 CostPerHour => F();
        public static EntityField2 IsReportable => F();
        public static EntityField2 ExpenseAccountId => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 FreightTaxCodeId => F();
        public static EntityField2 CommentId => F();
        public static EntityField2 ShippingMethodId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SupplierBuyingDetailEntity));
    }

    public static class TagFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Tag => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TagEntity));
    }

    public static class TaxCodeFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Code => F();
        public static EntityField2 Description => F();
        public static EntityField2 TaxCodeType => F();
        public static EntityField2 Rate => F();
        public static EntityField2 Threshold => F();
        public static EntityField2 PayedBehaviour => F();
        public static EntityField2 LinkedCardId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxCodeEntity));
    }

    public static class TaxCodeCollectedAccountFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 AccountRecordId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxCodeCollectedAccountEntity));
    }

    public static class TaxCodePaidAccountFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 AccountRecordId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxCodePaidAccountEntity));
    }

    public static class TaxTableFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxTableEntity));
    }

    public static class TaxTransactionFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 BusinessEventLineId => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 IsCollected => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxTransactionEntity));
    }

    public static class TaxTransactionComponentFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 TaxTransactionId => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 Amount => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxTransactionComponentEntity));
    }
}
