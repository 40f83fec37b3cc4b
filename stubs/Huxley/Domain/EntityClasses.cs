// Stand-in for Huxley's generated LLBLGen entity classes (VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses).
// Typed accessors over the field values an EntityBase2 holds by name, navigators and prefetch paths (see RelationClasses.cs).
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public partial class AccountEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string Identifier { get => GetValue<string>(); set => SetValue(value); }
        public int AccountNumber { get => GetValue<int>(); set => SetValue(value); }
        public string AccountName { get => GetValue<string>(); set => SetValue(value); }
        public string AccountDescription { get => GetValue<string>(); set => SetValue(value); }
        public int AcctType { get => GetValue<int>(); set => SetValue(value); }
        public int SubAcctType { get => GetValue<int>(); set => SetValue(value); }
        public int ChartLevel { get => GetValue<int>(); set => SetValue(value); }
        public decimal ConversionOpeningBalance { get => GetValue<decimal>(); set => SetValue(value); }
        public bool IsHeader { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsVisible { get => GetValue<bool>(); set => SetValue(value); }
        public int? ParentPtr { get => GetValue<int?>(); set => SetValue(value); }
        public int? TaxCodeRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ForeignCurrencyId { get => GetValue<int?>(); set => SetValue(value); }
        public DateTime LastModified { get => GetValue<DateTime>(); set => SetValue(value); }
        public DateTime? LastReconcileDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public TaxCodeEntity TaxCode { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public EntityCollection<AccountBalanceEntity> AccountBalances => GetCollection<AccountBalanceEntity>();
        public EntityCollection<AccountBankDetailEntity> AccountBankDetails => GetCollection<AccountBankDetailEntity>();
        public CurrencyEntity Currency { get => GetRelated<CurrencyEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathTaxCode => EntityRelations.Path<AccountEntity>("TaxCode");
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<AccountEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathAccountBalances => EntityRelations.Path<AccountEntity>("AccountBalances");
        public static IPrefetchPathElement2 PrefetchPathAccountBankDetails => EntityRelations.Path<AccountEntity>("AccountBankDetails");
        public static IPrefetchPathElement2 PrefetchPathCurrency => EntityRelations.Path<AccountEntity>("Currency");
    }

    public partial class AccountBalanceEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int AccountRecordId { get => GetValue<int>(); set => SetValue(value); }
        public decimal CurrentBalance { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class AccountBankDetailEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int AccountRecordId { get => GetValue<int>(); set => SetValue(value); }
        public int? BankingDetailRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public string BankCode { get => GetValue<string>(); set => SetValue(value); }
        public string CompanyTradingName { get => GetValue<string>(); set => SetValue(value); }
        public bool CreateBankFile { get => GetValue<bool>(); set => SetValue(value); }
        public string DirectEntryUserId { get => GetValue<string>(); set => SetValue(value); }
        public bool IncludeSelfBalancingTransaction { get => GetValue<bool>(); set => SetValue(value); }
        public BankingDetailEntity BankingDetail { get => GetRelated<BankingDetailEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathBankingDetail => EntityRelations.Path<AccountBankDetailEntity>("BankingDetail");
    }

    public partial class AccountRegisterEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int AccountId { get => GetValue<int>(); set => SetValue(value); }
        public int Year { get => GetValue<int>(); set => SetValue(value); }
        public int Month { get => GetValue<int>(); set => SetValue(value); }
        public decimal Activity { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Adjustment { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Activity13Period { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Adjustment13Period { get => GetValue<decimal>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public decimal? UnitCount { get => GetValue<decimal?>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<AccountRegisterEntity>("Account");
    }

    public partial class AccountTaxCodeEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int AccountId { get => GetValue<int>(); set => SetValue(value); }
        public int? TaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TaxTableId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class AccountBudgetEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int AccountId { get => GetValue<int>(); set => SetValue(value); }
        public int Year { get => GetValue<int>(); set => SetValue(value); }
        public int Month { get => GetValue<int>(); set => SetValue(value); }
        public decimal Amount { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class AccountingPropertyEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public DateTime ConvertDate { get => GetValue<DateTime>(); set => SetValue(value); }
        public int CurrentFiscalYear { get => GetValue<int>(); set => SetValue(value); }
        public int LastFiscalMonth { get => GetValue<int>(); set => SetValue(value); }
        public DateTime? LastRolloverDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int NumberPeriods { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
    }

    public partial class ActivityEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int? IncomeAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public bool Chargeable { get => GetValue<bool>(); set => SetValue(value); }
        public decimal Rate { get => GetValue<decimal>(); set => SetValue(value); }
        public int RateToUse { get => GetValue<int>(); set => SetValue(value); }
        public bool IsVisible { get => GetValue<bool>(); set => SetValue(value); }
        public string Identifier { get => GetValue<string>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public DateTime? LastModified { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int ActivityUnit { get => GetValue<int>(); set => SetValue(value); }
        public string UnitDescription { get => GetValue<string>(); set => SetValue(value); }
        public bool UseDescriptionOnSales { get => GetValue<bool>(); set => SetValue(value); }
        public int? SoldTaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class ActivitySlipEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public DateTime? LastModified { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Identifier { get => GetValue<string>(); set => SetValue(value); }
        public DateTime Date { get => GetValue<DateTime>(); set => SetValue(value); }
        public int ActivityId { get => GetValue<int>(); set => SetValue(value); }
        public int ProviderCardId { get => GetValue<int>(); set => SetValue(value); }
        public int? CustomerId { get => GetValue<int?>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal UnitCount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Rate { get => GetValue<decimal>(); set => SetValue(value); }
        public string Notes { get => GetValue<string>(); set => SetValue(value); }
        public decimal AdjustmentCount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal AdjustmentAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal AlreadyBilledCount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal AlreadyBilledAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public string StartStopDescription { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? StartTime { get => GetValue<DateTime?>(); set => SetValue(value); }
        public DateTime? EndTime { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int? ElapsedTime { get => GetValue<int?>(); set => SetValue(value); }
        public int? HourlySalaryPayrollCategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal PaidToEmployeeAmount { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class TimesheetEntryEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int EmployeeId { get => GetValue<int>(); set => SetValue(value); }
        public DateTime Date { get => GetValue<DateTime>(); set => SetValue(value); }
        public int HourlyWagesPayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
        public decimal Hours { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal HoursPaid { get => GetValue<decimal>(); set => SetValue(value); }
        public int? CustomerId { get => GetValue<int?>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
        public string Notes { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class AddressEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string Street { get => GetValue<string>(); set => SetValue(value); }
        public string City { get => GetValue<string>(); set => SetValue(value); }
        public string State { get => GetValue<string>(); set => SetValue(value); }
        public string PostalCode { get => GetValue<string>(); set => SetValue(value); }
        public string Country { get => GetValue<string>(); set => SetValue(value); }
        public string Phone01 { get => GetValue<string>(); set => SetValue(value); }
        public string Phone02 { get => GetValue<string>(); set => SetValue(value); }
        public string Phone03 { get => GetValue<string>(); set => SetValue(value); }
        public string Fax { get => GetValue<string>(); set => SetValue(value); }
        public string Email { get => GetValue<string>(); set => SetValue(value); }
        public string WebAddress { get => GetValue<string>(); set => SetValue(value); }
        public string ContactName { get => GetValue<string>(); set => SetValue(value); }
        public string Salutation { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class BankFeedAccountEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int? AccountId { get => GetValue<int?>(); set => SetValue(value); }
        public string FinancialInstitutionName { get => GetValue<string>(); set => SetValue(value); }
        public string FinancialInstitutionCode { get => GetValue<string>(); set => SetValue(value); }
        public string BankAccountName { get => GetValue<string>(); set => SetValue(value); }
        public string BankNumber { get => GetValue<string>(); set => SetValue(value); }
        public string BankAccountNumber { get => GetValue<string>(); set => SetValue(value); }
        public string BankAccountType { get => GetValue<string>(); set => SetValue(value); }
        public string RegistrationStatus { get => GetValue<string>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public EntityCollection<BankFeedTransactionEntity> BankFeedTransactions => GetCollection<BankFeedTransactionEntity>();
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<BankFeedAccountEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathBankFeedTransactions => EntityRelations.Path<BankFeedAccountEntity>("BankFeedTransactions");
    }

    public partial class BankFeedTransactionEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int? BankFeedAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public DateTime StatementDate { get => GetValue<DateTime>(); set => SetValue(value); }
        public DateTime Date { get => GetValue<DateTime>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public string TextField { get => GetValue<string>(); set => SetValue(value); }
        public string Reference { get => GetValue<string>(); set => SetValue(value); }
        public decimal Amount { get => GetValue<decimal>(); set => SetValue(value); }
        public bool IsCredit { get => GetValue<bool>(); set => SetValue(value); }
        public int Status { get => GetValue<int>(); set => SetValue(value); }
        public int? BusinessEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int? MatchingType { get => GetValue<int?>(); set => SetValue(value); }
        public BankFeedAccountEntity BankFeedAccount { get => GetRelated<BankFeedAccountEntity>(); set => SetRelated(value); }
        public BusinessEventEntity BusinessEvent { get => GetRelated<BusinessEventEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathBankFeedAccount => EntityRelations.Path<BankFeedTransactionEntity>("BankFeedAccount");
        public static IPrefetchPathElement2 PrefetchPathBusinessEvent => EntityRelations.Path<BankFeedTransactionEntity>("BusinessEvent");
    }

    public partial class BankingDetailEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string AccountName { get => GetValue<string>(); set => SetValue(value); }
        public string AccountNumber { get => GetValue<string>(); set => SetValue(value); }
        public string AbaaccountNumber { get => GetValue<string>(); set => SetValue(value); }
        public string BankNumber { get => GetValue<string>(); set => SetValue(value); }
        public string Detail1 { get => GetValue<string>(); set => SetValue(value); }
        public string Detail2 { get => GetValue<string>(); set => SetValue(value); }
        public string Detail3 { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class BusinessEventEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public Guid? TransactionUid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int Type { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public DateTime DateOccurred { get => GetValue<DateTime>(); set => SetValue(value); }
        public bool DateOccurredIs13Period { get => GetValue<bool>(); set => SetValue(value); }
        public string Memo { get => GetValue<string>(); set => SetValue(value); }
        public int? CategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public int? CardId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TermsId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ForeignCurrencyId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? CachedAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? CachedTaxAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AppliedAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AllocatedAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? CachedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? CachedTaxAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AppliedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AllocatedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? SaleEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int? PurchaseEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int? AccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TransactionSource { get => GetValue<int?>(); set => SetValue(value); }
        public int? PaymentEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int? OriginalSaleEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int? PaymentMethodId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? CurrencyExchangeRate { get => GetValue<decimal?>(); set => SetValue(value); }
        public bool IsTaxInclusive { get => GetValue<bool>(); set => SetValue(value); }
        public string Address { get => GetValue<string>(); set => SetValue(value); }
        public string Text01 { get => GetValue<string>(); set => SetValue(value); }
        public string Text02 { get => GetValue<string>(); set => SetValue(value); }
        public string Text03 { get => GetValue<string>(); set => SetValue(value); }
        public bool ChequeAlreadyPrinted { get => GetValue<bool>(); set => SetValue(value); }
        public int DocumentActionIntended { get => GetValue<int>(); set => SetValue(value); }
        public string ReferenceForCard { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? PromisedDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int DeliveryIntention { get => GetValue<int>(); set => SetValue(value); }
        public string Comment { get => GetValue<string>(); set => SetValue(value); }
        public int? SalesPersonId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ReferralSourceId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ShippingMethodId { get => GetValue<int?>(); set => SetValue(value); }
        public int? OnlinePaymentMethod { get => GetValue<int?>(); set => SetValue(value); }
        public int? SourceSaleOrderId { get => GetValue<int?>(); set => SetValue(value); }
        public DateTime LastModified { get => GetValue<DateTime>(); set => SetValue(value); }
        public CategoryEntity Category { get => GetRelated<CategoryEntity>(); set => SetRelated(value); }
        public EntityCollection<BusinessEventLineEntity> BusinessEventLinesUsingParent => GetCollection<BusinessEventLineEntity>();
        public EntityCollection<EventPropertyEntity> EventProperties => GetCollection<EventPropertyEntity>();
        public static IPrefetchPathElement2 PrefetchPathCategory => EntityRelations.Path<BusinessEventEntity>("Category");
        public static IPrefetchPathElement2 PrefetchPathBusinessEventLinesUsingParent => EntityRelations.Path<BusinessEventEntity>("BusinessEventLinesUsingParent");
        public static IPrefetchPathElement2 PrefetchPathEventProperties => EntityRelations.Path<BusinessEventEntity>("EventProperties");
        public bool? TaxablePaymentsReporting { get => GetValue<bool?>(); set => SetValue(value); }
        public int? SourcePurchaseOrderId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ReversedBusinessEventId { get => GetValue<int?>(); set => SetValue(value); }
        public DateTime? PayPeriodStart { get => GetValue<DateTime?>(); set => SetValue(value); }
        public DateTime? PayPeriodEnd { get => GetValue<DateTime?>(); set => SetValue(value); }
    }

    public partial class BusinessEventLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int ParentId { get => GetValue<int>(); set => SetValue(value); }
        public int Type { get => GetValue<int>(); set => SetValue(value); }
        public int? AccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
        public bool? IsCredit { get => GetValue<bool?>(); set => SetValue(value); }
        public decimal? Amount { get => GetValue<decimal?>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int? SaleEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int? SaleOrderId { get => GetValue<int?>(); set => SetValue(value); }
        public int? DepositedEventId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? AmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitCount { get => GetValue<decimal?>(); set => SetValue(value); }
        public int LineNumber { get => GetValue<int>(); set => SetValue(value); }
        public int? ItemId { get => GetValue<int?>(); set => SetValue(value); }
        public int? LocationId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? UnitAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusive { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusiveForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? ShipQuantity { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? DiscountPercent { get => GetValue<decimal?>(); set => SetValue(value); }
        public DateTime? Date { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int? ActivityId { get => GetValue<int?>(); set => SetValue(value); }
        public string UnitOfMeasure { get => GetValue<string>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public JobEntity Job { get => GetRelated<JobEntity>(); set => SetRelated(value); }
        public TaxTransactionEntity TaxTransaction { get => GetRelated<TaxTransactionEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<BusinessEventLineEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathJob => EntityRelations.Path<BusinessEventLineEntity>("Job");
        public static IPrefetchPathElement2 PrefetchPathTaxTransaction => EntityRelations.Path<BusinessEventLineEntity>("TaxTransaction");
        public int? PurchaseEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int? PurchaseOrderId { get => GetValue<int?>(); set => SetValue(value); }
        public int? PurchaseOrderItemLineId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class CardEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public DateTime LastModified { get => GetValue<DateTime>(); set => SetValue(value); }
        public string CardIdentifier { get => GetValue<string>(); set => SetValue(value); }
        public int CardType { get => GetValue<int>(); set => SetValue(value); }
        public string CompanyName { get => GetValue<string>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public string Name2 { get => GetValue<string>(); set => SetValue(value); }
        public bool IsIndividual { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsVisible { get => GetValue<bool>(); set => SetValue(value); }
        public string Notes { get => GetValue<string>(); set => SetValue(value); }
        public int? PaymentDetailsId { get => GetValue<int?>(); set => SetValue(value); }
        public EntityCollection<CardAddressEntity> CardAddresses => GetCollection<CardAddressEntity>();
        public EntityCollection<CardBalanceAndHistoryEntity> CardBalanceAndHistories => GetCollection<CardBalanceAndHistoryEntity>();
        public EntityCollection<CardCustomFieldValueEntity> CardCustomFieldValues => GetCollection<CardCustomFieldValueEntity>();
        public EntityCollection<CardCustomListValueEntity> CardCustomListValues => GetCollection<CardCustomListValueEntity>();
        public EntityCollection<CardTagMappingEntity> CardTagMappings => GetCollection<CardTagMappingEntity>();
        public EntityCollection<TaxCodeEntity> TaxCodes => GetCollection<TaxCodeEntity>();
        public EntityCollection<CustomerSellingDetailEntity> CustomerSellingDetailsUsingCustomer => GetCollection<CustomerSellingDetailEntity>();
        public EntityCollection<SupplierBuyingDetailEntity> SupplierBuyingDetails => GetCollection<SupplierBuyingDetailEntity>();
        public EntityCollection<SupplierPaymentDetailEntity> SupplierPaymentDetails => GetCollection<SupplierPaymentDetailEntity>();
        public EntityCollection<CardImageEntity> CardImages => GetCollection<CardImageEntity>();
        public PaymentDetailEntity PaymentDetail { get => GetRelated<PaymentDetailEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathCardAddresses => EntityRelations.Path<CardEntity>("CardAddresses");
        public static IPrefetchPathElement2 PrefetchPathCardBalanceAndHistories => EntityRelations.Path<CardEntity>("CardBalanceAndHistories");
        public static IPrefetchPathElement2 PrefetchPathCardCustomFieldValues => EntityRelations.Path<CardEntity>("CardCustomFieldValues");
        public static IPrefetchPathElement2 PrefetchPathCardCustomListValues => EntityRelations.Path<CardEntity>("CardCustomListValues");
        public static IPrefetchPathElement2 PrefetchPathCardTagMappings => EntityRelations.Path<CardEntity>("CardTagMappings");
        public static IPrefetchPathElement2 PrefetchPathTaxCodes => EntityRelations.Path<CardEntity>("TaxCodes");
        public static IPrefetchPathElement2 PrefetchPathCustomerSellingDetailsUsingCustomer => EntityRelations.Path<CardEntity>("CustomerSellingDetailsUsingCustomer");
        public static IPrefetchPathElement2 PrefetchPathSupplierBuyingDetails => EntityRelations.Path<CardEntity>("SupplierBuyingDetails");
        public static IPrefetchPathElement2 PrefetchPathSupplierPaymentDetails => EntityRelations.Path<CardEntity>("SupplierPaymentDetails");
        public static IPrefetchPathElement2 PrefetchPathCardImages => EntityRelations.Path<CardEntity>("CardImages");
        public static IPrefetchPathElement2 PrefetchPathPaymentDetail => EntityRelations.Path<CardEntity>("PaymentDetail");
    }

    public partial class CardAddressEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int CardRecordId { get => GetValue<int>(); set => SetValue(value); }
        public int? AddressRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public int AddressIndex { get => GetValue<int>(); set => SetValue(value); }
        public AddressEntity Address { get => GetRelated<AddressEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAddress => EntityRelations.Path<CardAddressEntity>("Address");
    }

    public partial class CardBalanceAndHistoryEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int CardId { get => GetValue<int>(); set => SetValue(value); }
        public decimal CurrentBalance { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class CardCustomFieldValueEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int CardRecordId { get => GetValue<int>(); set => SetValue(value); }
        public int FieldIndex { get => GetValue<int>(); set => SetValue(value); }
        public string Value { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class CardCustomListValueEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int CardRecordId { get => GetValue<int>(); set => SetValue(value); }
        public int? CustomListValueId { get => GetValue<int?>(); set => SetValue(value); }
        public CustomListValueEntity CustomListValue { get => GetRelated<CustomListValueEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathCustomListValue => EntityRelations.Path<CardCustomListValueEntity>("CustomListValue");
    }

    public partial class CardImageEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int CardId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ImageBinary { get => GetValue<byte[]>(); set => SetValue(value); }
    }

    public partial class CardTagMappingEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int CardRecordId { get => GetValue<int>(); set => SetValue(value); }
        public int? TagRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public TagEntity Tag { get => GetRelated<TagEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathTag => EntityRelations.Path<CardTagMappingEntity>("Tag");
    }

    public partial class CategoryEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string CategoryNumber { get => GetValue<string>(); set => SetValue(value); }
        public string CategoryName { get => GetValue<string>(); set => SetValue(value); }
        public string CategoryDescription { get => GetValue<string>(); set => SetValue(value); }
        public bool IsInactive { get => GetValue<bool>(); set => SetValue(value); }
    }

    public partial class CommentEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class CompanyDefaultAccountEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int AccountIndex { get => GetValue<int>(); set => SetValue(value); }
        public bool IsNeeded { get => GetValue<bool>(); set => SetValue(value); }
        public int? AccountRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<CompanyDefaultAccountEntity>("Account");
    }

    public partial class CompanyInfoEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string CompanyName { get => GetValue<string>(); set => SetValue(value); }
        public string Address { get => GetValue<string>(); set => SetValue(value); }
        public string Phone { get => GetValue<string>(); set => SetValue(value); }
        public string Fax { get => GetValue<string>(); set => SetValue(value); }
        public string Email { get => GetValue<string>(); set => SetValue(value); }
        public string Abn { get => GetValue<string>(); set => SetValue(value); }
        public string Abnbranch { get => GetValue<string>(); set => SetValue(value); }
        public string CompanyNumber { get => GetValue<string>(); set => SetValue(value); }
        public string TaxNumber { get => GetValue<string>(); set => SetValue(value); }
        public string MpspayeeNumber { get => GetValue<string>(); set => SetValue(value); }
        public string TradingName { get => GetValue<string>(); set => SetValue(value); }
        public string ClientCode { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class CompanyPreferenceEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public bool TrackCategories { get => GetValue<bool>(); set => SetValue(value); }
        public int RequireCategory { get => GetValue<int>(); set => SetValue(value); }
        public bool LockPeriods { get => GetValue<bool>(); set => SetValue(value); }
        public DateTime? LockDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public bool ChangeableTransactions { get => GetValue<bool>(); set => SetValue(value); }
        public bool UseAlphaAccountIdentifier { get => GetValue<bool>(); set => SetValue(value); }
        public bool? TaxablePaymentsReporting { get => GetValue<bool?>(); set => SetValue(value); }
        public bool GroupUndepositedFunds { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsOnlineEmail { get => GetValue<bool>(); set => SetValue(value); }
        public int CustomerNumberOfDaysForBalanceDue { get => GetValue<int>(); set => SetValue(value); }
        public int CustomerNumberOfDaysForDiscount { get => GetValue<int>(); set => SetValue(value); }
        public decimal CustomerDiscountForEarlyPayment { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CustomerChargeForLatePayment { get => GetValue<decimal>(); set => SetValue(value); }
        public int CustomerPaymentType { get => GetValue<int>(); set => SetValue(value); }
        public decimal DefaultCreditLimitCustomer { get => GetValue<decimal>(); set => SetValue(value); }
        public bool CustomerUseCardTaxCode { get => GetValue<bool>(); set => SetValue(value); }
        public int SupplierNumberOfDaysForBalanceDue { get => GetValue<int>(); set => SetValue(value); }
        public int SupplierNumberOfDaysForDiscount { get => GetValue<int>(); set => SetValue(value); }
        public decimal SupplierDiscountForEarlyPayment { get => GetValue<decimal>(); set => SetValue(value); }
        public int SupplierPaymentType { get => GetValue<int>(); set => SetValue(value); }
        public decimal DefaultCreditLimitSupplier { get => GetValue<decimal>(); set => SetValue(value); }
        public bool VendorUseCardTaxCode { get => GetValue<bool>(); set => SetValue(value); }
        public bool UseTimesheets { get => GetValue<bool>(); set => SetValue(value); }
        public int UseTimesheetsAction { get => GetValue<int>(); set => SetValue(value); }
        public int UseTimesheetsWeekStarts { get => GetValue<int>(); set => SetValue(value); }
        public string DefaultSaleInvoiceEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultSaleInvoiceEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultSaleOrderEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultSaleOrderEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultSaleQuoteEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultSaleQuoteEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public bool IncludeInvoiceNumberInEmail { get => GetValue<bool>(); set => SetValue(value); }
        public bool IncludeInvoiceOrderNumberInEmail { get => GetValue<bool>(); set => SetValue(value); }
        public bool IncludeInvoiceQuoteNumberInEmail { get => GetValue<bool>(); set => SetValue(value); }
        public string DefaultPurchaseInvoiceEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultPurchaseInvoiceEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultPurchaseOrderEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultPurchaseOrderEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultPurchaseQuoteEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultPurchaseQuoteEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public bool IncludePurchaseNumberInEmail { get => GetValue<bool>(); set => SetValue(value); }
        public bool IncludePurchaseOrderNumberInEmail { get => GetValue<bool>(); set => SetValue(value); }
        public bool IncludePurchaseQuoteNumberInEmail { get => GetValue<bool>(); set => SetValue(value); }
        public string DefaultPaySlipEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultPaySlipEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultNewPaySummaryEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultNewPaySummaryEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultAmendmentPaySummaryEmailSubject { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultAmendmentPaySummaryEmailBody { get => GetValue<string>(); set => SetValue(value); }
        public int? PriceLevelId { get => GetValue<int?>(); set => SetValue(value); }
        public int? DefaultCustomerTaxStatusId { get => GetValue<int?>(); set => SetValue(value); }
        public int? DefaultCustomerFreightId { get => GetValue<int?>(); set => SetValue(value); }
        public int? DefaultSupplierTaxStatusId { get => GetValue<int?>(); set => SetValue(value); }
        public int? DefaultSupplierFreightId { get => GetValue<int?>(); set => SetValue(value); }
        public int? CompanySendEmailProfileId { get => GetValue<int?>(); set => SetValue(value); }
        public PriceLevelEntity PriceLevel { get => GetRelated<PriceLevelEntity>(); set => SetRelated(value); }
        public TaxCodeEntity TaxCodeUsingDefaultCustomerTaxStatus { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public TaxCodeEntity TaxCodeUsingDefaultCustomerFreight { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public TaxCodeEntity TaxCodeUsingDefaultSupplierTaxStatus { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public TaxCodeEntity TaxCodeUsingDefaultSupplierFreight { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public CompanySendEmailProfileEntity CompanySendEmailProfile { get => GetRelated<CompanySendEmailProfileEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathPriceLevel => EntityRelations.Path<CompanyPreferenceEntity>("PriceLevel");
        public static IPrefetchPathElement2 PrefetchPathTaxCodeUsingDefaultCustomerTaxStatus => EntityRelations.Path<CompanyPreferenceEntity>("TaxCodeUsingDefaultCustomerTaxStatus");
        public static IPrefetchPathElement2 PrefetchPathTaxCodeUsingDefaultCustomerFreight => EntityRelations.Path<CompanyPreferenceEntity>("TaxCodeUsingDefaultCustomerFreight");
        public static IPrefetchPathElement2 PrefetchPathTaxCodeUsingDefaultSupplierTaxStatus => EntityRelations.Path<CompanyPreferenceEntity>("TaxCodeUsingDefaultSupplierTaxStatus");
        public static IPrefetchPathElement2 PrefetchPathTaxCodeUsingDefaultSupplierFreight => EntityRelations.Path<CompanyPreferenceEntity>("TaxCodeUsingDefaultSupplierFreight");
        public static IPrefetchPathElement2 PrefetchPathCompanySendEmailProfile => EntityRelations.Path<CompanyPreferenceEntity>("CompanySendEmailProfile");
    }

    public partial class CompanySendEmailProfileEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string FromName { get => GetValue<string>(); set => SetValue(value); }
        public string ReplyToEmail { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class CurrencyEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string Code { get => GetValue<string>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public decimal ManualExchangeRate { get => GetValue<decimal>(); set => SetValue(value); }
        public bool IsLocalCurrency { get => GetValue<bool>(); set => SetValue(value); }
    }

    public partial class CustomFormEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string FormName { get => GetValue<string>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int? FormCategory { get => GetValue<int?>(); set => SetValue(value); }
        public int? FormSubCategory { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class CustomListEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int ListType { get => GetValue<int>(); set => SetValue(value); }
        public int ListIndex { get => GetValue<int>(); set => SetValue(value); }
        public string ListName { get => GetValue<string>(); set => SetValue(value); }
        public bool IsSystem { get => GetValue<bool>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
    }

    public partial class CustomListValueEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int CustomListRecordId { get => GetValue<int>(); set => SetValue(value); }
        public string Value { get => GetValue<string>(); set => SetValue(value); }
        public CustomListEntity CustomList { get => GetRelated<CustomListEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathCustomList => EntityRelations.Path<CustomListValueEntity>("CustomList");
    }

    public partial class CustomerSellingDetailEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
        public string Abnnumber { get => GetValue<string>(); set => SetValue(value); }
        public string Abnbranch { get => GetValue<string>(); set => SetValue(value); }
        public decimal BillingRate { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CreditLimit { get => GetValue<decimal>(); set => SetValue(value); }
        public bool IsOnHold { get => GetValue<bool>(); set => SetValue(value); }
        public string Memo { get => GetValue<string>(); set => SetValue(value); }
        public decimal VolumeDiscount { get => GetValue<decimal>(); set => SetValue(value); }
        public bool UseCustomerTaxCode { get => GetValue<bool>(); set => SetValue(value); }
        public int InvoiceLayoutType { get => GetValue<int>(); set => SetValue(value); }
        public string PrintedForm { get => GetValue<string>(); set => SetValue(value); }
        public string TaxIdNumber { get => GetValue<string>(); set => SetValue(value); }
        public int? PriceLevelId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public int? FreightTaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public int? IncomeAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? CommentId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ShippingMethodId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TermsId { get => GetValue<int?>(); set => SetValue(value); }
        public int? SalesPersonId { get => GetValue<int?>(); set => SetValue(value); }
        public int InvoiceDelivery { get => GetValue<int>(); set => SetValue(value); }
        public TaxCodeEntity TaxCode { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public TaxCodeEntity TaxCodeUsingFreight { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public CommentEntity Comment { get => GetRelated<CommentEntity>(); set => SetRelated(value); }
        public PriceLevelEntity PriceLevel { get => GetRelated<PriceLevelEntity>(); set => SetRelated(value); }
        public ShippingMethodEntity ShippingMethod { get => GetRelated<ShippingMethodEntity>(); set => SetRelated(value); }
        public TermEntity Term { get => GetRelated<TermEntity>(); set => SetRelated(value); }
        public CardEntity CardUsingSalesPerson { get => GetRelated<CardEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathTaxCode => EntityRelations.Path<CustomerSellingDetailEntity>("TaxCode");
        public static IPrefetchPathElement2 PrefetchPathTaxCodeUsingFreight => EntityRelations.Path<CustomerSellingDetailEntity>("TaxCodeUsingFreight");
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<CustomerSellingDetailEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathComment => EntityRelations.Path<CustomerSellingDetailEntity>("Comment");
        public static IPrefetchPathElement2 PrefetchPathPriceLevel => EntityRelations.Path<CustomerSellingDetailEntity>("PriceLevel");
        public static IPrefetchPathElement2 PrefetchPathShippingMethod => EntityRelations.Path<CustomerSellingDetailEntity>("ShippingMethod");
        public static IPrefetchPathElement2 PrefetchPathTerm => EntityRelations.Path<CustomerSellingDetailEntity>("Term");
        public static IPrefetchPathElement2 PrefetchPathCardUsingSalesPerson => EntityRelations.Path<CustomerSellingDetailEntity>("CardUsingSalesPerson");
    }

    public partial class EmployeePayrollDetailEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int EmployeeId { get => GetValue<int>(); set => SetValue(value); }
        public DateTime? DateOfBirth { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int Gender { get => GetValue<int>(); set => SetValue(value); }
        public DateTime? StartDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int EmploymentBasis { get => GetValue<int>(); set => SetValue(value); }
        public int EmploymentCategory { get => GetValue<int>(); set => SetValue(value); }
        public int EmploymentStatus { get => GetValue<int>(); set => SetValue(value); }
        public int? EmploymentClassificationId { get => GetValue<int?>(); set => SetValue(value); }
        public int PaySlipDelivery { get => GetValue<int>(); set => SetValue(value); }
        public string PaySlipEmail { get => GetValue<string>(); set => SetValue(value); }
        public decimal AnnualSalary { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal HourlyRate { get => GetValue<decimal>(); set => SetValue(value); }
        public int PayFrequency { get => GetValue<int>(); set => SetValue(value); }
        public decimal WeeklyPayPeriodHours { get => GetValue<decimal>(); set => SetValue(value); }
        public string SuperannuationFundMembershipNumber { get => GetValue<string>(); set => SetValue(value); }
        public string TaxFileNumber { get => GetValue<string>(); set => SetValue(value); }
        public decimal WithholdingVariationRate { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal TotalRebates { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal ExtraTax { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal BillingRate { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CostPerHour { get => GetValue<decimal>(); set => SetValue(value); }
        public string Memo { get => GetValue<string>(); set => SetValue(value); }
        public bool IsReportable { get => GetValue<bool>(); set => SetValue(value); }
        public string Abnnumber { get => GetValue<string>(); set => SetValue(value); }
        public int? WagesExpenseAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? SuperannuationFundId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TaxTableId { get => GetValue<int?>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public SuperannuationFundEntity SuperannuationFund { get => GetRelated<SuperannuationFundEntity>(); set => SetRelated(value); }
        public TaxTableEntity TaxTable { get => GetRelated<TaxTableEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<EmployeePayrollDetailEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathSuperannuationFund => EntityRelations.Path<EmployeePayrollDetailEntity>("SuperannuationFund");
        public static IPrefetchPathElement2 PrefetchPathTaxTable => EntityRelations.Path<EmployeePayrollDetailEntity>("TaxTable");
        public int? PaymentMethod { get => GetValue<int?>(); set => SetValue(value); }
        public DateTime? TerminationDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string OriginCountry { get => GetValue<string>(); set => SetValue(value); }
        public int? IncomeStream { get => GetValue<int?>(); set => SetValue(value); }
        public int? CategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public int? PayBasis { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class EmploymentClassificationEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class EventPropertyEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int BusinessEventId { get => GetValue<int>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public int? ValueInt { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class FormTemplateSettingEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string TemplateName { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class InvoicePaymentScheduleEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int BusinessEventId { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? DueDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int InstallmentNumber { get => GetValue<int>(); set => SetValue(value); }
        public int PaymentType { get => GetValue<int>(); set => SetValue(value); }
        public decimal ReceivableAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal ReceivedAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public int Status { get => GetValue<int>(); set => SetValue(value); }
    }

    public partial class InventoryTransactionEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int BusinessEventLineId { get => GetValue<int>(); set => SetValue(value); }
        public int ItemId { get => GetValue<int>(); set => SetValue(value); }
        public double Quantity { get => GetValue<double>(); set => SetValue(value); }
        public decimal UnitCost { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class JobEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string Identifier { get => GetValue<string>(); set => SetValue(value); }
        public bool IsHeader { get => GetValue<bool>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public double PercentCompleted { get => GetValue<double>(); set => SetValue(value); }
        public DateTime? StartDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public DateTime? EndDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Contact { get => GetValue<string>(); set => SetValue(value); }
        public string Manager { get => GetValue<string>(); set => SetValue(value); }
        public bool IsActive { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsTrackReimbursements { get => GetValue<bool>(); set => SetValue(value); }
        public DateTime LastModified { get => GetValue<DateTime>(); set => SetValue(value); }
        public int? ParentPtr { get => GetValue<int?>(); set => SetValue(value); }
        public int? CustomerCardId { get => GetValue<int?>(); set => SetValue(value); }
        public JobEntity Job { get => GetRelated<JobEntity>(); set => SetRelated(value); }
        public CardEntity Card { get => GetRelated<CardEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathJob => EntityRelations.Path<JobEntity>("Job");
        public static IPrefetchPathElement2 PrefetchPathCard => EntityRelations.Path<JobEntity>("Card");
    }

    public partial class JobBudgetEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int JobId { get => GetValue<int>(); set => SetValue(value); }
        public int AccountId { get => GetValue<int>(); set => SetValue(value); }
        public decimal Budget { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class JobRegisterEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int JobId { get => GetValue<int>(); set => SetValue(value); }
        public int AccountId { get => GetValue<int>(); set => SetValue(value); }
        public int Year { get => GetValue<int>(); set => SetValue(value); }
        public int Month { get => GetValue<int>(); set => SetValue(value); }
        public decimal Cost { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Expense { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Income { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Cost13Period { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Expense13Period { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Income13Period { get => GetValue<decimal>(); set => SetValue(value); }
        public JobEntity Job { get => GetRelated<JobEntity>(); set => SetRelated(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathJob => EntityRelations.Path<JobRegisterEntity>("Job");
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<JobRegisterEntity>("Account");
    }

    public partial class JournalLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int JournalTransactionRecordId { get => GetValue<int>(); set => SetValue(value); }
        public int? AccountRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal Amount { get => GetValue<decimal>(); set => SetValue(value); }
        public bool IsCredit { get => GetValue<bool>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public bool Cleared { get => GetValue<bool>(); set => SetValue(value); }
        public DateTime? ReconciledDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public decimal? UnitCount { get => GetValue<decimal?>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public JobEntity Job { get => GetRelated<JobEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<JournalLineEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathJob => EntityRelations.Path<JournalLineEntity>("Job");
    }

    public partial class JournalTransactionEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string JournalType { get => GetValue<string>(); set => SetValue(value); }
        public DateTime DateOccurred { get => GetValue<DateTime>(); set => SetValue(value); }
        public DateTime DatePosted { get => GetValue<DateTime>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int? BusinessEventId { get => GetValue<int?>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string EventIdentifier { get => GetValue<string>(); set => SetValue(value); }
        public int? GroupId { get => GetValue<int?>(); set => SetValue(value); }
        public int? AuditOperationType { get => GetValue<int?>(); set => SetValue(value); }
        public DateTime LastModified { get => GetValue<DateTime>(); set => SetValue(value); }
        public bool Is13Period { get => GetValue<bool>(); set => SetValue(value); }
        public EntityCollection<JournalLineEntity> JournalLines => GetCollection<JournalLineEntity>();
        public BusinessEventEntity BusinessEvent { get => GetRelated<BusinessEventEntity>(); set => SetRelated(value); }
        public JournalTransactionEntity JournalTransactionUsingGroup { get => GetRelated<JournalTransactionEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathJournalLines => EntityRelations.Path<JournalTransactionEntity>("JournalLines");
        public static IPrefetchPathElement2 PrefetchPathBusinessEvent => EntityRelations.Path<JournalTransactionEntity>("BusinessEvent");
        public static IPrefetchPathElement2 PrefetchPathJournalTransactionUsingGroup => EntityRelations.Path<JournalTransactionEntity>("JournalTransactionUsingGroup");
    }

    public partial class LocationEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string Identifier { get => GetValue<string>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public bool IsActive { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsVisible { get => GetValue<bool>(); set => SetValue(value); }
        public bool CanSell { get => GetValue<bool>(); set => SetValue(value); }
        public string Notes { get => GetValue<string>(); set => SetValue(value); }
        public int? AddressId { get => GetValue<int?>(); set => SetValue(value); }
        public AddressEntity Address { get => GetRelated<AddressEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAddress => EntityRelations.Path<LocationEntity>("Address");
    }

    public partial class PaymentDetailEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int? PaymentMethodId { get => GetValue<int?>(); set => SetValue(value); }
        public string CardNumber { get => GetValue<string>(); set => SetValue(value); }
        public string NameOnCard { get => GetValue<string>(); set => SetValue(value); }
        public string Notes { get => GetValue<string>(); set => SetValue(value); }
        public int? BankingDetailId { get => GetValue<int?>(); set => SetValue(value); }
        public PaymentMethodEntity PaymentMethod { get => GetRelated<PaymentMethodEntity>(); set => SetRelated(value); }
        public BankingDetailEntity BankingDetail { get => GetRelated<BankingDetailEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathPaymentMethod => EntityRelations.Path<PaymentDetailEntity>("PaymentMethod");
        public static IPrefetchPathElement2 PrefetchPathBankingDetail => EntityRelations.Path<PaymentDetailEntity>("BankingDetail");
    }

    public partial class PaymentMethodEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class PaymentTermsEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string CustomerTerms { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class PayrollCategoryEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int Type { get => GetValue<int>(); set => SetValue(value); }
        public int? WageType { get => GetValue<int?>(); set => SetValue(value); }
        public int? CalculationBasis { get => GetValue<int?>(); set => SetValue(value); }
        public bool IsSystem { get => GetValue<bool>(); set => SetValue(value); }
        public int? PayRate { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? PayRateMultiplier { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? FixedHourlyPayRate { get => GetValue<decimal?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int? AccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? StpCategory { get => GetValue<int?>(); set => SetValue(value); }
        public bool AutoAdjustBase { get => GetValue<bool>(); set => SetValue(value); }
        public decimal? CalculationBasisPercentage { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? CalculationBasisPayrollCategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? CalculationBasisAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? CalculationBasisHours { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? CalculationBasisPeriod { get => GetValue<int?>(); set => SetValue(value); }
        public bool? PrintOnPayAdvice { get => GetValue<bool?>(); set => SetValue(value); }
        public bool EndYearCarryOverEntitlement { get => GetValue<bool>(); set => SetValue(value); }
        public int? LimitType { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? LimitPercentage { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? LimitPayrollCategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? LimitAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? LimitPeriod { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? Threshold { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? ExpenseAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ContributionBasis { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? CalculationBasisExclusion { get => GetValue<decimal?>(); set => SetValue(value); }
    }

    public partial class PriceLevelEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public int LevelIndex { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
    }

    public partial class ProfitSplitEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int CompanyType { get => GetValue<int>(); set => SetValue(value); }
        public int FiscalYear { get => GetValue<int>(); set => SetValue(value); }
        public EntityCollection<ProfitSplitAllocationEntity> ProfitSplitAllocations => GetCollection<ProfitSplitAllocationEntity>();
        public static IPrefetchPathElement2 PrefetchPathProfitSplitAllocations => EntityRelations.Path<ProfitSplitEntity>("ProfitSplitAllocations");
    }

    public partial class ProfitSplitAllocationEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int ProfitSplitId { get => GetValue<int>(); set => SetValue(value); }
        public int LineNumber { get => GetValue<int>(); set => SetValue(value); }
        public int AllocationType { get => GetValue<int>(); set => SetValue(value); }
        public decimal AllocationValue { get => GetValue<decimal>(); set => SetValue(value); }
        public int CurrentEarningsAccountId { get => GetValue<int>(); set => SetValue(value); }
        public int RetainedEarningsAccountId { get => GetValue<int>(); set => SetValue(value); }
        public int? PartnerAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public AccountEntity AccountUsingCurrentEarnings { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public AccountEntity AccountUsingRetainedEarnings { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<ProfitSplitAllocationEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathAccountUsingCurrentEarnings => EntityRelations.Path<ProfitSplitAllocationEntity>("AccountUsingCurrentEarnings");
        public static IPrefetchPathElement2 PrefetchPathAccountUsingRetainedEarnings => EntityRelations.Path<ProfitSplitAllocationEntity>("AccountUsingRetainedEarnings");
    }

    public partial class PurchaseOrderEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int CardId { get => GetValue<int>(); set => SetValue(value); }
        public int? ForeignCurrencyId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal CachedAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CachedTaxAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal? AllocatedAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal CachedAmountForeign { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CachedTaxAmountForeign { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal? AllocatedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public DateTime DateOccurred { get => GetValue<DateTime>(); set => SetValue(value); }
        public string ReferenceForCard { get => GetValue<string>(); set => SetValue(value); }
        public int? TermsId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? AppliedAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AppliedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? CategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public string Memo { get => GetValue<string>(); set => SetValue(value); }
        public int Status { get => GetValue<int>(); set => SetValue(value); }
        public string Address { get => GetValue<string>(); set => SetValue(value); }
        public decimal? CurrencyExchangeRate { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? ShippingMethodId { get => GetValue<int?>(); set => SetValue(value); }
        public string Comment { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? PromisedDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public int DeliveryIntention { get => GetValue<int>(); set => SetValue(value); }
        public bool? TaxablePaymentsReporting { get => GetValue<bool?>(); set => SetValue(value); }
    }

    public partial class PurchaseOrderLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int ParentPurchaseOrderId { get => GetValue<int>(); set => SetValue(value); }
        public int Type { get => GetValue<int>(); set => SetValue(value); }
        public int LineNumber { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int? AccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? Amount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? ItemId { get => GetValue<int?>(); set => SetValue(value); }
        public int? LocationId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? UnitAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusive { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusiveForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? Quantity { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? ReceivedQuantity { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? DiscountPercent { get => GetValue<decimal?>(); set => SetValue(value); }
        public DateTime? Date { get => GetValue<DateTime?>(); set => SetValue(value); }
    }

    public partial class PurchaseOrderPropertyEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int PurchaseOrderId { get => GetValue<int>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public int? ValueInt { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class ReferralSourceEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class RoleEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public int? SystemRoleEnum { get => GetValue<int?>(); set => SetValue(value); }
        public bool IsSystem { get => GetValue<bool>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
    }

    public partial class SaleOrderEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public DateTime? LastModified { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public DateTime DateOccurred { get => GetValue<DateTime>(); set => SetValue(value); }
        public int Status { get => GetValue<int>(); set => SetValue(value); }
        public int CardId { get => GetValue<int>(); set => SetValue(value); }
        public int? TermsId { get => GetValue<int?>(); set => SetValue(value); }
        public string ReferenceForCard { get => GetValue<string>(); set => SetValue(value); }
        public string Address { get => GetValue<string>(); set => SetValue(value); }
        public string Comment { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? PromisedDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Memo { get => GetValue<string>(); set => SetValue(value); }
        public int? DeliveryIntention { get => GetValue<int?>(); set => SetValue(value); }
        public decimal CachedAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CachedTaxAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal? AppliedAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AllocatedAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal CachedAmountForeign { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CachedTaxAmountForeign { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal? AppliedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AllocatedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? ForeignCurrencyId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? CurrencyExchangeRate { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? CategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public int? SalesPersonId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ReferralSourceId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ShippingMethodId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class SaleQuoteEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public DateTime? LastModified { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public DateTime DateOccurred { get => GetValue<DateTime>(); set => SetValue(value); }
        public int? CardId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TermsId { get => GetValue<int?>(); set => SetValue(value); }
        public string ReferenceForCard { get => GetValue<string>(); set => SetValue(value); }
        public string Address { get => GetValue<string>(); set => SetValue(value); }
        public string Comment { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? PromisedDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Memo { get => GetValue<string>(); set => SetValue(value); }
        public int? DeliveryIntention { get => GetValue<int?>(); set => SetValue(value); }
        public decimal CachedAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CachedTaxAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal? CachedAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? CachedTaxAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? ForeignCurrencyId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? CurrencyExchangeRate { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? CategoryId { get => GetValue<int?>(); set => SetValue(value); }
        public int? SalesPersonId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ReferralSourceId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ShippingMethodId { get => GetValue<int?>(); set => SetValue(value); }
        public int? Status { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class SaleOrderLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int ParentSaleOrderId { get => GetValue<int>(); set => SetValue(value); }
        public int Type { get => GetValue<int>(); set => SetValue(value); }
        public int LineNumber { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int? AccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? Amount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? ItemId { get => GetValue<int?>(); set => SetValue(value); }
        public int? LocationId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ActivityId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? UnitAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusive { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusiveForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? ShipQuantity { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? DiscountPercent { get => GetValue<decimal?>(); set => SetValue(value); }
        public DateTime? Date { get => GetValue<DateTime?>(); set => SetValue(value); }
        public decimal? UnitCount { get => GetValue<decimal?>(); set => SetValue(value); }
        public string UnitOfMeasure { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class SaleQuoteLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int ParentSaleQuoteId { get => GetValue<int>(); set => SetValue(value); }
        public int Type { get => GetValue<int>(); set => SetValue(value); }
        public int LineNumber { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int? AccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? Amount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? AmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public int? ItemId { get => GetValue<int?>(); set => SetValue(value); }
        public int? LocationId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ActivityId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal? UnitAmount { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusive { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? UnitAmountInclusiveForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? ShipQuantity { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal? DiscountPercent { get => GetValue<decimal?>(); set => SetValue(value); }
        public DateTime? Date { get => GetValue<DateTime?>(); set => SetValue(value); }
        public decimal? UnitCount { get => GetValue<decimal?>(); set => SetValue(value); }
        public string UnitOfMeasure { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class SaleOrderPropertyEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int SaleOrderId { get => GetValue<int>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public int? ValueInt { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class SaleQuotePropertyEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int SaleQuoteId { get => GetValue<int>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public int? ValueInt { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class ShippingMethodEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class SuperannuationFundEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string EmployerMembershipNumber { get => GetValue<string>(); set => SetValue(value); }
        public string ContactPhoneNumber { get => GetValue<string>(); set => SetValue(value); }
        public string Website { get => GetValue<string>(); set => SetValue(value); }
        public int FundType { get => GetValue<int>(); set => SetValue(value); }
        public bool IsPaySuperFund { get => GetValue<bool>(); set => SetValue(value); }
        public string SuperProductAbn { get => GetValue<string>(); set => SetValue(value); }
        public string SuperProductId { get => GetValue<string>(); set => SetValue(value); }
        public string SuperProductName { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class SupplierBuyingDetailEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int SupplierId { get => GetValue<int>(); set => SetValue(value); }
        public string Abnnumber { get => GetValue<string>(); set => SetValue(value); }
        public string Abnbranch { get => GetValue<string>(); set => SetValue(value); }
        public decimal BillingRate { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal CreditLimit { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal? VolumeDiscount { get => GetValue<decimal?>(); set => SetValue(value); }
        public bool UseSupplierTaxCode { get => GetValue<bool>(); set => SetValue(value); }
        public string Memo { get => GetValue<string>(); set => SetValue(value); }
        public int PurchaseLayoutType { get => GetValue<int>(); set => SetValue(value); }
        public string PrintedForm { get => GetValue<string>(); set => SetValue(value); }
        public string TaxIdNumber { get => GetValue<string>(); set => SetValue(value); }
        public decimal CostPerHour { get => GetValue<decimal>(); set => SetValue(value); }
        public bool IsReportable { get => GetValue<bool>(); set => SetValue(value); }
        public int? ExpenseAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public int? FreightTaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public int? CommentId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ShippingMethodId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TermsId { get => GetValue<int?>(); set => SetValue(value); }
        public bool? TaxablePaymentsReporting { get => GetValue<bool?>(); set => SetValue(value); }
        public string PaymentMemo { get => GetValue<string>(); set => SetValue(value); }
        public int PurchaseDelivery { get => GetValue<int>(); set => SetValue(value); }
        public TaxCodeEntity TaxCode { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public TaxCodeEntity TaxCodeUsingFreight { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public CommentEntity Comment { get => GetRelated<CommentEntity>(); set => SetRelated(value); }
        public ShippingMethodEntity ShippingMethod { get => GetRelated<ShippingMethodEntity>(); set => SetRelated(value); }
        public TermEntity Term { get => GetRelated<TermEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathTaxCode => EntityRelations.Path<SupplierBuyingDetailEntity>("TaxCode");
        public static IPrefetchPathElement2 PrefetchPathTaxCodeUsingFreight => EntityRelations.Path<SupplierBuyingDetailEntity>("TaxCodeUsingFreight");
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<SupplierBuyingDetailEntity>("Account");
        public static IPrefetchPathElement2 PrefetchPathComment => EntityRelations.Path<SupplierBuyingDetailEntity>("Comment");
        public static IPrefetchPathElement2 PrefetchPathShippingMethod => EntityRelations.Path<SupplierBuyingDetailEntity>("ShippingMethod");
        public static IPrefetchPathElement2 PrefetchPathTerm => EntityRelations.Path<SupplierBuyingDetailEntity>("Term");
    }

    public partial class SupplierPaymentDetailEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int SupplierId { get => GetValue<int>(); set => SetValue(value); }
        public int? BankingDetailsId { get => GetValue<int?>(); set => SetValue(value); }
        public BankingDetailEntity BankingDetail { get => GetRelated<BankingDetailEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathBankingDetail => EntityRelations.Path<SupplierPaymentDetailEntity>("BankingDetail");
    }

    public partial class TagEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public string Tag { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class TaxCodeEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string Code { get => GetValue<string>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public int TaxCodeType { get => GetValue<int>(); set => SetValue(value); }
        public double Rate { get => GetValue<double>(); set => SetValue(value); }
        public decimal Threshold { get => GetValue<decimal>(); set => SetValue(value); }
        public int PayedBehaviour { get => GetValue<int>(); set => SetValue(value); }
        public int? LinkedCardId { get => GetValue<int?>(); set => SetValue(value); }
        public DateTime LastModified { get => GetValue<DateTime>(); set => SetValue(value); }
        public TaxCodePaidAccountEntity TaxCodePaidAccount { get => GetRelated<TaxCodePaidAccountEntity>(); set => SetRelated(value); }
        public TaxCodeCollectedAccountEntity TaxCodeCollectedAccount { get => GetRelated<TaxCodeCollectedAccountEntity>(); set => SetRelated(value); }
        public CardEntity Card { get => GetRelated<CardEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathTaxCodePaidAccount => EntityRelations.Path<TaxCodeEntity>("TaxCodePaidAccount");
        public static IPrefetchPathElement2 PrefetchPathTaxCodeCollectedAccount => EntityRelations.Path<TaxCodeEntity>("TaxCodeCollectedAccount");
        public static IPrefetchPathElement2 PrefetchPathCard => EntityRelations.Path<TaxCodeEntity>("Card");
    }

    public partial class TaxCodeCollectedAccountEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int TaxCodeId { get => GetValue<int>(); set => SetValue(value); }
        public int? AccountRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<TaxCodeCollectedAccountEntity>("Account");
    }

    public partial class TaxCodePaidAccountEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int TaxCodeId { get => GetValue<int>(); set => SetValue(value); }
        public int? AccountRecordId { get => GetValue<int?>(); set => SetValue(value); }
        public AccountEntity Account { get => GetRelated<AccountEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathAccount => EntityRelations.Path<TaxCodePaidAccountEntity>("Account");
    }

    public partial class TaxTableEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? RevisionDate { get => GetValue<DateTime?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
    }

    public partial class TaxTransactionEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int BusinessEventLineId { get => GetValue<int>(); set => SetValue(value); }
        public int? SaleOrderLineId { get => GetValue<int?>(); set => SetValue(value); }
        public int? SaleQuoteLineId { get => GetValue<int?>(); set => SetValue(value); }
        public int? TaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public bool IsCollected { get => GetValue<bool>(); set => SetValue(value); }
        public TaxCodeEntity TaxCode { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public EntityCollection<TaxTransactionComponentEntity> TaxTransactionComponents => GetCollection<TaxTransactionComponentEntity>();
        public static IPrefetchPathElement2 PrefetchPathTaxCode => EntityRelations.Path<TaxTransactionEntity>("TaxCode");
        public static IPrefetchPathElement2 PrefetchPathTaxTransactionComponents => EntityRelations.Path<TaxTransactionEntity>("TaxTransactionComponents");
        public int? PurchaseOrderLineId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class TaxTransactionComponentEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int TaxTransactionId { get => GetValue<int>(); set => SetValue(value); }
        public int? TaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal Amount { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal? AmountForeign { get => GetValue<decimal?>(); set => SetValue(value); }
        public TaxCodeEntity TaxCode { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathTaxCode => EntityRelations.Path<TaxTransactionComponentEntity>("TaxCode");
    }

    public partial class TermEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public short PaymentType { get => GetValue<short>(); set => SetValue(value); }
        public int NumberOfDaysForBalanceDue { get => GetValue<int>(); set => SetValue(value); }
        public int NumberOfDaysForDiscount { get => GetValue<int>(); set => SetValue(value); }
        public double DiscountForEarlyPayment { get => GetValue<double>(); set => SetValue(value); }
        public double ChargeForLatePayment { get => GetValue<double>(); set => SetValue(value); }
    }

    public partial class TransactableEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public bool IsActive { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsInventoried { get => GetValue<bool>(); set => SetValue(value); }
        public bool TaxablePurchase { get => GetValue<bool>(); set => SetValue(value); }
        public int? TaxablePurchaseId { get => GetValue<int?>(); set => SetValue(value); }
        public bool TaxableSale { get => GetValue<bool>(); set => SetValue(value); }
        public int? TaxableSaleId { get => GetValue<int?>(); set => SetValue(value); }
        public int? BuyingDefaultExpenseAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public TaxCodeEntity TaxCode { get => GetRelated<TaxCodeEntity>(); set => SetRelated(value); }
        public AccountTaxCodeEntity AccountTaxCode { get => GetRelated<AccountTaxCodeEntity>(); set => SetRelated(value); }
        public static IPrefetchPathElement2 PrefetchPathTaxCode => EntityRelations.Path<TransactableEntity>("TaxCode");
        public static IPrefetchPathElement2 PrefetchPathAccountTaxCode => EntityRelations.Path<TransactableEntity>("AccountTaxCode");
    }

    public partial class EmployeePayAllocationEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int EmployeeId { get => GetValue<int>(); set => SetValue(value); }
        public int AllocationIndex { get => GetValue<int>(); set => SetValue(value); }
        public int AllocationType { get => GetValue<int>(); set => SetValue(value); }
        public decimal AllocationAmount { get => GetValue<decimal>(); set => SetValue(value); }
        public int? BankingDetailId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class EmployeeStandardPayLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int EmployeePayrollDetailId { get => GetValue<int>(); set => SetValue(value); }
        public int PayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
        public string Kind { get => GetValue<string>(); set => SetValue(value); }
        public int Type { get => GetValue<int>(); set => SetValue(value); }
        public decimal Hours { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Amount { get => GetValue<decimal>(); set => SetValue(value); }
        public int? JobId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class EntitlementAccrualEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int EmployeePayrollDetailId { get => GetValue<int>(); set => SetValue(value); }
        public int PayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
        public int PayrollYear { get => GetValue<int>(); set => SetValue(value); }
        public decimal CarryOver { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal YearToDate { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class EmployeePaymentSummaryEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int EmployeePayrollDetailId { get => GetValue<int>(); set => SetValue(value); }
        public int PayrollYear { get => GetValue<int>(); set => SetValue(value); }
        public bool IsAmended { get => GetValue<bool>(); set => SetValue(value); }
    }

    public partial class PayLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int? BusinessEventId { get => GetValue<int?>(); set => SetValue(value); }
        public int EmployeeId { get => GetValue<int>(); set => SetValue(value); }
        public int PayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
        public DateTime PayDate { get => GetValue<DateTime>(); set => SetValue(value); }
        public decimal Hours { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Amount { get => GetValue<decimal>(); set => SetValue(value); }
    }
}
