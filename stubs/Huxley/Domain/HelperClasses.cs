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
        public static EntityField2 Uid => F();
        public static EntityField2 Identifier => F();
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
        public static EntityField2 ForeignCurrencyId => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 LastReconcileDate => F();
        /// <summary>
        /// The field name is taken from the calling property's name through CallerMemberName, and
        /// only that name and the entity type are passed on. Renaming a property therefore renames
        /// its field. No field index or column data is given, unlike generated LLBLGen field
        /// classes.
        /// </summary>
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
        public static EntityField2 Uid => F();
        public static EntityField2 UnitCount => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountRegisterEntity));
    }

    public static class AccountTaxCodeFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 TaxTableId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountTaxCodeEntity));
    }

    public static class AccountBudgetFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 Year => F();
        public static EntityField2 Month => F();
        public static EntityField2 Amount => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountBudgetEntity));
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
        public static EntityField2 Uid => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(AccountingPropertyEntity));
    }

    public static class ActivityFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 IncomeAccountId => F();
        public static EntityField2 Chargeable => F();
        public static EntityField2 Rate => F();
        public static EntityField2 RateToUse => F();
        public static EntityField2 IsVisible => F();
        public static EntityField2 Identifier => F();
        public static EntityField2 Name => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 Description => F();
        public static EntityField2 ActivityUnit => F();
        public static EntityField2 UnitDescription => F();
        public static EntityField2 UseDescriptionOnSales => F();
        public static EntityField2 SoldTaxCodeId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ActivityEntity));
    }

    public static class ActivitySlipFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 Identifier => F();
        public static EntityField2 Date => F();
        public static EntityField2 ActivityId => F();
        public static EntityField2 ProviderCardId => F();
        public static EntityField2 CustomerId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 UnitCount => F();
        public static EntityField2 Rate => F();
        public static EntityField2 Notes => F();
        public static EntityField2 AdjustmentCount => F();
        public static EntityField2 AdjustmentAmount => F();
        public static EntityField2 AlreadyBilledCount => F();
        public static EntityField2 AlreadyBilledAmount => F();
        public static EntityField2 StartStopDescription => F();
        public static EntityField2 StartTime => F();
        public static EntityField2 EndTime => F();
        public static EntityField2 ElapsedTime => F();
        public static EntityField2 HourlySalaryPayrollCategoryId => F();
        public static EntityField2 PaidToEmployeeAmount => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ActivitySlipEntity));
    }

    public static class TimesheetEntryFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 EmployeeId => F();
        public static EntityField2 Date => F();
        public static EntityField2 HourlyWagesPayrollCategoryId => F();
        public static EntityField2 Hours => F();
        public static EntityField2 HoursPaid => F();
        public static EntityField2 CustomerId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 Notes => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TimesheetEntryEntity));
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

    public static class BankFeedAccountFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Uid => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 FinancialInstitutionName => F();
        public static EntityField2 FinancialInstitutionCode => F();
        public static EntityField2 BankAccountName => F();
        public static EntityField2 BankNumber => F();
        public static EntityField2 BankAccountNumber => F();
        public static EntityField2 BankAccountType => F();
        public static EntityField2 RegistrationStatus => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(BankFeedAccountEntity));
    }

    public static class BankFeedTransactionFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Uid => F();
        public static EntityField2 BankFeedAccountId => F();
        public static EntityField2 StatementDate => F();
        public static EntityField2 Date => F();
        public static EntityField2 Description => F();
        public static EntityField2 TextField => F();
        public static EntityField2 Reference => F();
        public static EntityField2 Amount => F();
        public static EntityField2 IsCredit => F();
        public static EntityField2 Status => F();
        public static EntityField2 BusinessEventId => F();
        public static EntityField2 MatchingType => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(BankFeedTransactionEntity));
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
        public static EntityField2 Uid => F();
        public static EntityField2 TransactionUid => F();
        public static EntityField2 Type => F();
        public static EntityField2 Description => F();
        public static EntityField2 DateOccurred => F();
        public static EntityField2 DateOccurredIs13Period => F();
        public static EntityField2 Memo => F();
        public static EntityField2 CategoryId => F();
        public static EntityField2 TermsId => F();
        public static EntityField2 CardId => F();
        public static EntityField2 ForeignCurrencyId => F();
        public static EntityField2 CachedAmount => F();
        public static EntityField2 CachedTaxAmount => F();
        public static EntityField2 AppliedAmount => F();
        public static EntityField2 AllocatedAmount => F();
        public static EntityField2 CachedAmountForeign => F();
        public static EntityField2 CachedTaxAmountForeign => F();
        public static EntityField2 AppliedAmountForeign => F();
        public static EntityField2 AllocatedAmountForeign => F();
        public static EntityField2 SaleEventId => F();
        public static EntityField2 PurchaseEventId => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 TransactionSource => F();
        public static EntityField2 PaymentEventId => F();
        public static EntityField2 OriginalSaleEventId => F();
        public static EntityField2 PaymentMethodId => F();
        public static EntityField2 CurrencyExchangeRate => F();
        public static EntityField2 IsTaxInclusive => F();
        public static EntityField2 Address => F();
        public static EntityField2 Text01 => F();
        public static EntityField2 Text02 => F();
        public static EntityField2 Text03 => F();
        public static EntityField2 ChequeAlreadyPrinted => F();
        public static EntityField2 DocumentActionIntended => F();
        public static EntityField2 ReferenceForCard => F();
        public static EntityField2 PromisedDate => F();
        public static EntityField2 DeliveryIntention => F();
        public static EntityField2 Comment => F();
        public static EntityField2 SalesPersonId => F();
        public static EntityField2 ReferralSourceId => F();
        public static EntityField2 ShippingMethodId => F();
        public static EntityField2 OnlinePaymentMethod => F();
        public static EntityField2 SourceSaleOrderId => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 TaxablePaymentsReporting => F();
        public static EntityField2 SourcePurchaseOrderId => F();
        public static EntityField2 ReversedBusinessEventId => F();
        public static EntityField2 PayPeriodStart => F();
        public static EntityField2 PayPeriodEnd => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(BusinessEventEntity));
    }

    public static class BusinessEventLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ParentId => F();
        public static EntityField2 Type => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 IsCredit => F();
        public static EntityField2 Amount => F();
        public static EntityField2 Description => F();
        public static EntityField2 SaleEventId => F();
        public static EntityField2 SaleOrderId => F();
        public static EntityField2 DepositedEventId => F();
        public static EntityField2 AmountForeign => F();
        public static EntityField2 UnitCount => F();
        public static EntityField2 LineNumber => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 LocationId => F();
        public static EntityField2 UnitAmount => F();
        public static EntityField2 UnitAmountForeign => F();
        public static EntityField2 UnitAmountInclusive => F();
        public static EntityField2 UnitAmountInclusiveForeign => F();
        public static EntityField2 ShipQuantity => F();
        public static EntityField2 DiscountPercent => F();
        public static EntityField2 Date => F();
        public static EntityField2 ActivityId => F();
        public static EntityField2 UnitOfMeasure => F();
        public static EntityField2 PurchaseEventId => F();
        public static EntityField2 PurchaseOrderId => F();
        public static EntityField2 PurchaseOrderItemLineId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(BusinessEventLineEntity));
    }

    public static class CardFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Uid => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 CardIdentifier => F();
        public static EntityField2 CardType => F();
        public static EntityField2 CompanyName => F();
        public static EntityField2 Name => F();
        public static EntityField2 Name2 => F();
        public static EntityField2 IsIndividual => F();
        public static EntityField2 IsVisible => F();
        public static EntityField2 Notes => F();
        public static EntityField2 PaymentDetailsId => F();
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
        public static EntityField2 FieldIndex => F();
        public static EntityField2 Value => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardCustomFieldValueEntity));
    }

    public static class CardCustomListValueFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 CardRecordId => F();
        public static EntityField2 CustomListValueId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardCustomListValueEntity));
    }

    public static class CardImageFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 CardId => F();
        public static EntityField2 ImageBinary => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CardImageEntity));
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
        public static EntityField2 Uid => F();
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
        public static EntityField2 Uid => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CompanyDefaultAccountEntity));
    }

    public static class CompanyInfoFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 CompanyName => F();
        public static EntityField2 Address => F();
        public static EntityField2 Phone => F();
        public static EntityField2 Fax => F();
        public static EntityField2 Email => F();
        public static EntityField2 Abn => F();
        public static EntityField2 Abnbranch => F();
        public static EntityField2 CompanyNumber => F();
        public static EntityField2 TaxNumber => F();
        public static EntityField2 MpspayeeNumber => F();
        public static EntityField2 TradingName => F();
        public static EntityField2 ClientCode => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CompanyInfoEntity));
    }

    public static class CompanyPreferenceFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 TrackCategories => F();
        public static EntityField2 RequireCategory => F();
        public static EntityField2 LockPeriods => F();
        public static EntityField2 LockDate => F();
        public static EntityField2 ChangeableTransactions => F();
        public static EntityField2 UseAlphaAccountIdentifier => F();
        public static EntityField2 TaxablePaymentsReporting => F();
        public static EntityField2 GroupUndepositedFunds => F();
        public static EntityField2 IsOnlineEmail => F();
        public static EntityField2 CustomerNumberOfDaysForBalanceDue => F();
        public static EntityField2 CustomerNumberOfDaysForDiscount => F();
        public static EntityField2 CustomerDiscountForEarlyPayment => F();
        public static EntityField2 CustomerChargeForLatePayment => F();
        public static EntityField2 CustomerPaymentType => F();
        public static EntityField2 DefaultCreditLimitCustomer => F();
        public static EntityField2 CustomerUseCardTaxCode => F();
        public static EntityField2 SupplierNumberOfDaysForBalanceDue => F();
        public static EntityField2 SupplierNumberOfDaysForDiscount => F();
        public static EntityField2 SupplierDiscountForEarlyPayment => F();
        public static EntityField2 SupplierPaymentType => F();
        public static EntityField2 DefaultCreditLimitSupplier => F();
        public static EntityField2 VendorUseCardTaxCode => F();
        public static EntityField2 UseTimesheets => F();
        public static EntityField2 UseTimesheetsAction => F();
        public static EntityField2 UseTimesheetsWeekStarts => F();
        public static EntityField2 DefaultSaleInvoiceEmailSubject => F();
        public static EntityField2 DefaultSaleInvoiceEmailBody => F();
        public static EntityField2 DefaultSaleOrderEmailSubject => F();
        public static EntityField2 DefaultSaleOrderEmailBody => F();
        public static EntityField2 DefaultSaleQuoteEmailSubject => F();
        public static EntityField2 DefaultSaleQuoteEmailBody => F();
        public static EntityField2 IncludeInvoiceNumberInEmail => F();
        public static EntityField2 IncludeInvoiceOrderNumberInEmail => F();
        public static EntityField2 IncludeInvoiceQuoteNumberInEmail => F();
        public static EntityField2 DefaultPurchaseInvoiceEmailSubject => F();
        public static EntityField2 DefaultPurchaseInvoiceEmailBody => F();
        public static EntityField2 DefaultPurchaseOrderEmailSubject => F();
        public static EntityField2 DefaultPurchaseOrderEmailBody => F();
        public static EntityField2 DefaultPurchaseQuoteEmailSubject => F();
        public static EntityField2 DefaultPurchaseQuoteEmailBody => F();
        public static EntityField2 IncludePurchaseNumberInEmail => F();
        public static EntityField2 IncludePurchaseOrderNumberInEmail => F();
        public static EntityField2 IncludePurchaseQuoteNumberInEmail => F();
        public static EntityField2 DefaultPaySlipEmailSubject => F();
        public static EntityField2 DefaultPaySlipEmailBody => F();
        public static EntityField2 DefaultNewPaySummaryEmailSubject => F();
        public static EntityField2 DefaultNewPaySummaryEmailBody => F();
        public static EntityField2 DefaultAmendmentPaySummaryEmailSubject => F();
        public static EntityField2 DefaultAmendmentPaySummaryEmailBody => F();
        public static EntityField2 PriceLevelId => F();
        public static EntityField2 DefaultCustomerTaxStatusId => F();
        public static EntityField2 DefaultCustomerFreightId => F();
        public static EntityField2 DefaultSupplierTaxStatusId => F();
        public static EntityField2 DefaultSupplierFreightId => F();
        public static EntityField2 CompanySendEmailProfileId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CompanyPreferenceEntity));
    }

    public static class CompanySendEmailProfileFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 FromName => F();
        public static EntityField2 ReplyToEmail => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CompanySendEmailProfileEntity));
    }

    public static class CurrencyFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Uid => F();
        public static EntityField2 Code => F();
        public static EntityField2 Name => F();
        public static EntityField2 ManualExchangeRate => F();
        public static EntityField2 IsLocalCurrency => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CurrencyEntity));
    }

    public static class CustomFormFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 FormName => F();
        public static EntityField2 Description => F();
        public static EntityField2 FormCategory => F();
        public static EntityField2 FormSubCategory => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(CustomFormEntity));
    }

    public static class CustomListFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ListType => F();
        public static EntityField2 ListIndex => F();
        public static EntityField2 ListName => F();
        public static EntityField2 IsSystem => F();
        public static EntityField2 Uid => F();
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
        public static EntityField2 TermsId => F();
        public static EntityField2 SalesPersonId => F();
        public static EntityField2 InvoiceDelivery => F();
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
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 PaymentMethod => F();
        public static EntityField2 TerminationDate => F();
        public static EntityField2 OriginCountry => F();
        public static EntityField2 IncomeStream => F();
        public static EntityField2 CategoryId => F();
        public static EntityField2 PayBasis => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EmployeePayrollDetailEntity));
    }

    public static class EmploymentClassificationFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EmploymentClassificationEntity));
    }

    public static class EventPropertyFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 BusinessEventId => F();
        public static EntityField2 Name => F();
        public static EntityField2 ValueInt => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EventPropertyEntity));
    }

    public static class FormTemplateSettingFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 TemplateName => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(FormTemplateSettingEntity));
    }

    public static class InvoicePaymentScheduleFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 BusinessEventId => F();
        public static EntityField2 Description => F();
        public static EntityField2 DueDate => F();
        public static EntityField2 InstallmentNumber => F();
        public static EntityField2 PaymentType => F();
        public static EntityField2 ReceivableAmount => F();
        public static EntityField2 ReceivedAmount => F();
        public static EntityField2 Status => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(InvoicePaymentScheduleEntity));
    }

    public static class InventoryTransactionFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 BusinessEventLineId => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 Quantity => F();
        public static EntityField2 UnitCost => F();
        public static EntityField2 LocationId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(InventoryTransactionEntity));
    }

    public static class JobFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 Identifier => F();
        public static EntityField2 IsHeader => F();
        public static EntityField2 Name => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Description => F();
        public static EntityField2 PercentCompleted => F();
        public static EntityField2 StartDate => F();
        public static EntityField2 EndDate => F();
        public static EntityField2 Contact => F();
        public static EntityField2 Manager => F();
        public static EntityField2 IsActive => F();
        public static EntityField2 IsTrackReimbursements => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 ParentPtr => F();
        public static EntityField2 CustomerCardId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(JobEntity));
    }

    public static class JobBudgetFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Uid => F();
        public static EntityField2 JobId => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 Budget => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(JobBudgetEntity));
    }

    public static class JobRegisterFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Uid => F();
        public static EntityField2 JobId => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 Year => F();
        public static EntityField2 Month => F();
        public static EntityField2 Cost => F();
        public static EntityField2 Expense => F();
        public static EntityField2 Income => F();
        public static EntityField2 Cost13Period => F();
        public static EntityField2 Expense13Period => F();
        public static EntityField2 Income13Period => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(JobRegisterEntity));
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
        public static EntityField2 ReconciledDate => F();
        public static EntityField2 UnitCount => F();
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
        public static EntityField2 Uid => F();
        public static EntityField2 EventIdentifier => F();
        public static EntityField2 GroupId => F();
        public static EntityField2 AuditOperationType => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 Is13Period => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(JournalTransactionEntity));
    }

    public static class LocationFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Uid => F();
        public static EntityField2 Identifier => F();
        public static EntityField2 Name => F();
        public static EntityField2 IsActive => F();
        public static EntityField2 IsVisible => F();
        public static EntityField2 CanSell => F();
        public static EntityField2 Notes => F();
        public static EntityField2 AddressId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(LocationEntity));
    }

    public static class PaymentDetailFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 PaymentMethodId => F();
        public static EntityField2 CardNumber => F();
        public static EntityField2 NameOnCard => F();
        public static EntityField2 Notes => F();
        public static EntityField2 BankingDetailId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PaymentDetailEntity));
    }

    public static class PaymentMethodFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PaymentMethodEntity));
    }

    public static class PaymentTermsFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 CustomerTerms => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PaymentTermsEntity));
    }

    public static class PayrollCategoryFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 Type => F();
        public static EntityField2 WageType => F();
        public static EntityField2 CalculationBasis => F();
        public static EntityField2 IsSystem => F();
        public static EntityField2 PayRate => F();
        public static EntityField2 PayRateMultiplier => F();
        public static EntityField2 FixedHourlyPayRate => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Description => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 StpCategory => F();
        public static EntityField2 AutoAdjustBase => F();
        public static EntityField2 CalculationBasisPercentage => F();
        public static EntityField2 CalculationBasisPayrollCategoryId => F();
        public static EntityField2 CalculationBasisAmount => F();
        public static EntityField2 CalculationBasisHours => F();
        public static EntityField2 CalculationBasisPeriod => F();
        public static EntityField2 PrintOnPayAdvice => F();
        public static EntityField2 EndYearCarryOverEntitlement => F();
        public static EntityField2 LimitType => F();
        public static EntityField2 LimitPercentage => F();
        public static EntityField2 LimitPayrollCategoryId => F();
        public static EntityField2 LimitAmount => F();
        public static EntityField2 LimitPeriod => F();
        public static EntityField2 Threshold => F();
        public static EntityField2 ExpenseAccountId => F();
        public static EntityField2 ContributionBasis => F();
        public static EntityField2 CalculationBasisExclusion => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PayrollCategoryEntity));
    }

    public static class PriceLevelFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Name => F();
        public static EntityField2 LevelIndex => F();
        public static EntityField2 ChangeCtr => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PriceLevelEntity));
    }

    public static class ProfitSplitFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 CompanyType => F();
        public static EntityField2 FiscalYear => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ProfitSplitEntity));
    }

    public static class ProfitSplitAllocationFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ProfitSplitId => F();
        public static EntityField2 LineNumber => F();
        public static EntityField2 AllocationType => F();
        public static EntityField2 AllocationValue => F();
        public static EntityField2 CurrentEarningsAccountId => F();
        public static EntityField2 RetainedEarningsAccountId => F();
        public static EntityField2 PartnerAccountId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ProfitSplitAllocationEntity));
    }

    public static class PurchaseOrderFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 CardId => F();
        public static EntityField2 ForeignCurrencyId => F();
        public static EntityField2 CachedAmount => F();
        public static EntityField2 CachedTaxAmount => F();
        public static EntityField2 AllocatedAmount => F();
        public static EntityField2 CachedAmountForeign => F();
        public static EntityField2 CachedTaxAmountForeign => F();
        public static EntityField2 AllocatedAmountForeign => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 Description => F();
        public static EntityField2 DateOccurred => F();
        public static EntityField2 ReferenceForCard => F();
        public static EntityField2 TermsId => F();
        public static EntityField2 AppliedAmount => F();
        public static EntityField2 AppliedAmountForeign => F();
        public static EntityField2 CategoryId => F();
        public static EntityField2 Memo => F();
        public static EntityField2 Status => F();
        public static EntityField2 Address => F();
        public static EntityField2 CurrencyExchangeRate => F();
        public static EntityField2 ShippingMethodId => F();
        public static EntityField2 Comment => F();
        public static EntityField2 PromisedDate => F();
        public static EntityField2 DeliveryIntention => F();
        public static EntityField2 TaxablePaymentsReporting => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PurchaseOrderEntity));
    }

    public static class PurchaseOrderLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ParentPurchaseOrderId => F();
        public static EntityField2 Type => F();
        public static EntityField2 LineNumber => F();
        public static EntityField2 Description => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 Amount => F();
        public static EntityField2 AmountForeign => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 UnitCount => F();
        public static EntityField2 LocationId => F();
        public static EntityField2 UnitAmount => F();
        public static EntityField2 UnitAmountForeign => F();
        public static EntityField2 UnitAmountInclusive => F();
        public static EntityField2 UnitAmountInclusiveForeign => F();
        public static EntityField2 Quantity => F();
        public static EntityField2 ReceivedQuantity => F();
        public static EntityField2 DiscountPercent => F();
        public static EntityField2 Date => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PurchaseOrderLineEntity));
    }

    public static class PurchaseOrderPropertyFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 PurchaseOrderId => F();
        public static EntityField2 Name => F();
        public static EntityField2 ValueInt => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PurchaseOrderPropertyEntity));
    }

    public static class ReferralSourceFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Description => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ReferralSourceEntity));
    }

    public static class RoleFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 SystemRoleEnum => F();
        public static EntityField2 IsSystem => F();
        public static EntityField2 Name => F();
        public static EntityField2 ChangeCtr => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(RoleEntity));
    }

    public static class SaleOrderFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 Description => F();
        public static EntityField2 DateOccurred => F();
        public static EntityField2 Status => F();
        public static EntityField2 CardId => F();
        public static EntityField2 TermsId => F();
        public static EntityField2 ReferenceForCard => F();
        public static EntityField2 Address => F();
        public static EntityField2 Comment => F();
        public static EntityField2 PromisedDate => F();
        public static EntityField2 Memo => F();
        public static EntityField2 DeliveryIntention => F();
        public static EntityField2 CachedAmount => F();
        public static EntityField2 CachedTaxAmount => F();
        public static EntityField2 AppliedAmount => F();
        public static EntityField2 AllocatedAmount => F();
        public static EntityField2 CachedAmountForeign => F();
        public static EntityField2 CachedTaxAmountForeign => F();
        public static EntityField2 AppliedAmountForeign => F();
        public static EntityField2 AllocatedAmountForeign => F();
        public static EntityField2 ForeignCurrencyId => F();
        public static EntityField2 CurrencyExchangeRate => F();
        public static EntityField2 CategoryId => F();
        public static EntityField2 SalesPersonId => F();
        public static EntityField2 ReferralSourceId => F();
        public static EntityField2 ShippingMethodId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SaleOrderEntity));
    }

    public static class SaleQuoteFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 Description => F();
        public static EntityField2 DateOccurred => F();
        public static EntityField2 CardId => F();
        public static EntityField2 TermsId => F();
        public static EntityField2 ReferenceForCard => F();
        public static EntityField2 Address => F();
        public static EntityField2 Comment => F();
        public static EntityField2 PromisedDate => F();
        public static EntityField2 Memo => F();
        public static EntityField2 DeliveryIntention => F();
        public static EntityField2 CachedAmount => F();
        public static EntityField2 CachedTaxAmount => F();
        public static EntityField2 CachedAmountForeign => F();
        public static EntityField2 CachedTaxAmountForeign => F();
        public static EntityField2 ForeignCurrencyId => F();
        public static EntityField2 CurrencyExchangeRate => F();
        public static EntityField2 CategoryId => F();
        public static EntityField2 SalesPersonId => F();
        public static EntityField2 ReferralSourceId => F();
        public static EntityField2 ShippingMethodId => F();
        public static EntityField2 Status => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SaleQuoteEntity));
    }

    public static class SaleOrderLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ParentSaleOrderId => F();
        public static EntityField2 Type => F();
        public static EntityField2 LineNumber => F();
        public static EntityField2 Description => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 Amount => F();
        public static EntityField2 AmountForeign => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 LocationId => F();
        public static EntityField2 ActivityId => F();
        public static EntityField2 UnitAmount => F();
        public static EntityField2 UnitAmountForeign => F();
        public static EntityField2 UnitAmountInclusive => F();
        public static EntityField2 UnitAmountInclusiveForeign => F();
        public static EntityField2 ShipQuantity => F();
        public static EntityField2 DiscountPercent => F();
        public static EntityField2 Date => F();
        public static EntityField2 UnitCount => F();
        public static EntityField2 UnitOfMeasure => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SaleOrderLineEntity));
    }

    public static class SaleQuoteLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ParentSaleQuoteId => F();
        public static EntityField2 Type => F();
        public static EntityField2 LineNumber => F();
        public static EntityField2 Description => F();
        public static EntityField2 AccountId => F();
        public static EntityField2 JobId => F();
        public static EntityField2 Amount => F();
        public static EntityField2 AmountForeign => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 LocationId => F();
        public static EntityField2 ActivityId => F();
        public static EntityField2 UnitAmount => F();
        public static EntityField2 UnitAmountForeign => F();
        public static EntityField2 UnitAmountInclusive => F();
        public static EntityField2 UnitAmountInclusiveForeign => F();
        public static EntityField2 ShipQuantity => F();
        public static EntityField2 DiscountPercent => F();
        public static EntityField2 Date => F();
        public static EntityField2 UnitCount => F();
        public static EntityField2 UnitOfMeasure => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SaleQuoteLineEntity));
    }

    public static class SaleOrderPropertyFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 SaleOrderId => F();
        public static EntityField2 Name => F();
        public static EntityField2 ValueInt => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SaleOrderPropertyEntity));
    }

    public static class SaleQuotePropertyFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 SaleQuoteId => F();
        public static EntityField2 Name => F();
        public static EntityField2 ValueInt => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SaleQuotePropertyEntity));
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
        public static EntityField2 Uid => F();
        public static EntityField2 Description => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 EmployerMembershipNumber => F();
        public static EntityField2 ContactPhoneNumber => F();
        public static EntityField2 Website => F();
        public static EntityField2 FundType => F();
        public static EntityField2 IsPaySuperFund => F();
        public static EntityField2 SuperProductAbn => F();
        public static EntityField2 SuperProductId => F();
        public static EntityField2 SuperProductName => F();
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
        public static EntityField2 TermsId => F();
        public static EntityField2 TaxablePaymentsReporting => F();
        public static EntityField2 PaymentMemo => F();
        public static EntityField2 PurchaseDelivery => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SupplierBuyingDetailEntity));
    }

    public static class SupplierPaymentDetailFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 SupplierId => F();
        public static EntityField2 BankingDetailsId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SupplierPaymentDetailEntity));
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
        public static EntityField2 Uid => F();
        public static EntityField2 Code => F();
        public static EntityField2 Description => F();
        public static EntityField2 TaxCodeType => F();
        public static EntityField2 Rate => F();
        public static EntityField2 Threshold => F();
        public static EntityField2 PayedBehaviour => F();
        public static EntityField2 LinkedCardId => F();
        public static EntityField2 LastModified => F();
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
        public static EntityField2 Uid => F();
        public static EntityField2 Description => F();
        public static EntityField2 RevisionDate => F();
        public static EntityField2 ChangeCtr => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxTableEntity));
    }

    public static class TaxTransactionFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 BusinessEventLineId => F();
        public static EntityField2 SaleOrderLineId => F();
        public static EntityField2 SaleQuoteLineId => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 IsCollected => F();
        public static EntityField2 PurchaseOrderLineId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxTransactionEntity));
    }

    public static class TaxTransactionComponentFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 TaxTransactionId => F();
        public static EntityField2 TaxCodeId => F();
        public static EntityField2 Amount => F();
        public static EntityField2 AmountForeign => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TaxTransactionComponentEntity));
    }

    public static class TermFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 PaymentType => F();
        public static EntityField2 NumberOfDaysForBalanceDue => F();
        public static EntityField2 NumberOfDaysForDiscount => F();
        public static EntityField2 DiscountForEarlyPayment => F();
        public static EntityField2 ChargeForLatePayment => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TermEntity));
    }

    public static class TransactableFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 IsActive => F();
        public static EntityField2 IsInventoried => F();
        public static EntityField2 TaxablePurchase => F();
        public static EntityField2 TaxablePurchaseId => F();
        public static EntityField2 TaxableSale => F();
        public static EntityField2 TaxableSaleId => F();
        public static EntityField2 BuyingDefaultExpenseAccountId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(TransactableEntity));
    }

    /// <summary>The kind of a row where a general journal's row type is tested (BusinessEvent.Type of a general journal).</summary>
    public enum UniDataEntityTypeEnum
    {
        BusinessEvent = 2
    }

    /// <summary>The entities of the company file, one value each.</summary>
    public enum EntityType
    {
        AccountEntity,
        AccountBalanceEntity,
        AccountBankDetailEntity,
        AccountRegisterEntity,
        AccountTaxCodeEntity,
        AccountBudgetEntity,
        AccountingPropertyEntity,
        ActivityEntity,
        ActivitySlipEntity,
        TimesheetEntryEntity,
        AddressEntity,
        BankFeedAccountEntity,
        BankFeedTransactionEntity,
        BankingDetailEntity,
        BusinessEventEntity,
        BusinessEventLineEntity,
        CardEntity,
        CardAddressEntity,
        CardBalanceAndHistoryEntity,
        CardCustomFieldValueEntity,
        CardCustomListValueEntity,
        CardImageEntity,
        CardTagMappingEntity,
        CategoryEntity,
        CommentEntity,
        CompanyDefaultAccountEntity,
        CompanyInfoEntity,
        CompanyPreferenceEntity,
        CompanySendEmailProfileEntity,
        CurrencyEntity,
        CustomFormEntity,
        CustomListEntity,
        CustomListValueEntity,
        CustomerSellingDetailEntity,
        EmployeePayrollDetailEntity,
        EmploymentClassificationEntity,
        EventPropertyEntity,
        FormTemplateSettingEntity,
        InventoryTransactionEntity,
        InvoicePaymentScheduleEntity,
        ItemEntity,
        JobEntity,
        JobBudgetEntity,
        JobRegisterEntity,
        JournalLineEntity,
        JournalTransactionEntity,
        LinkedPayrollCategoryEntity,
        LocationEntity,
        PaymentDetailEntity,
        PaymentMethodEntity,
        PaymentTermsEntity,
        PayrollCategoryEntity,
        PayrollCategoryExemptionEntity,
        PriceLevelEntity,
        ProfitSplitEntity,
        ProfitSplitAllocationEntity,
        PurchaseOrderEntity,
        PurchaseOrderPropertyEntity,
        ReferralSourceEntity,
        RoleEntity,
        SaleOrderEntity,
        SaleQuoteEntity,
        SaleOrderLineEntity,
        SaleQuoteLineEntity,
        SaleOrderPropertyEntity,
        SaleQuotePropertyEntity,
        ShippingMethodEntity,
        SuperannuationFundEntity,
        SupplierBuyingDetailEntity,
        SupplierPaymentDetailEntity,
        TagEntity,
        TaxCodeEntity,
        TaxCodeCollectedAccountEntity,
        TaxCodePaidAccountEntity,
        TaxTableEntity,
        TaxTransactionEntity,
        TaxTransactionComponentEntity,
        TermEntity,
        TransactableEntity,
        UserEntity,
        UserRoleEntity
    }

    public static class EmployeePayAllocationFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 EmployeeId => F();
        public static EntityField2 AllocationIndex => F();
        public static EntityField2 AllocationType => F();
        public static EntityField2 AllocationAmount => F();
        public static EntityField2 BankingDetailId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EmployeePayAllocationEntity));
    }

    public static class EmployeeStandardPayLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 EmployeePayrollDetailId => F();
        public static EntityField2 PayrollCategoryId => F();
        public static EntityField2 Kind => F();
        public static EntityField2 Type => F();
        public static EntityField2 Hours => F();
        public static EntityField2 Amount => F();
        public static EntityField2 JobId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EmployeeStandardPayLineEntity));
    }

    public static class EntitlementAccrualFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 EmployeePayrollDetailId => F();
        public static EntityField2 PayrollCategoryId => F();
        public static EntityField2 PayrollYear => F();
        public static EntityField2 CarryOver => F();
        public static EntityField2 YearToDate => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EntitlementAccrualEntity));
    }

    public static class EmployeePaymentSummaryFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 EmployeePayrollDetailId => F();
        public static EntityField2 PayrollYear => F();
        public static EntityField2 IsAmended => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(EmployeePaymentSummaryEntity));
    }

    public static class PayLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 BusinessEventId => F();
        public static EntityField2 EmployeeId => F();
        public static EntityField2 PayrollCategoryId => F();
        public static EntityField2 PayDate => F();
        public static EntityField2 Hours => F();
        public static EntityField2 Amount => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PayLineEntity));
    }
}
