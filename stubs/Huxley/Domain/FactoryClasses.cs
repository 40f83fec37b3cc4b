// Stand-in for Huxley's generated LLBLGen QueryFactory: one entity query per entity.
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses
{
    public class QueryFactory : QueryFactoryBase2
    {
        public EntityQuery<AccountEntity> Account => Query<AccountEntity>();
        public EntityQuery<AccountBalanceEntity> AccountBalance => Query<AccountBalanceEntity>();
        public EntityQuery<AccountBankDetailEntity> AccountBankDetail => Query<AccountBankDetailEntity>();
        public EntityQuery<AccountRegisterEntity> AccountRegister => Query<AccountRegisterEntity>();
        public EntityQuery<AccountTaxCodeEntity> AccountTaxCode => Query<AccountTaxCodeEntity>();
        public EntityQuery<AccountBudgetEntity> AccountBudget => Query<AccountBudgetEntity>();
        public EntityQuery<AccountingPropertyEntity> AccountingProperty => Query<AccountingPropertyEntity>();
        public EntityQuery<ActivityEntity> Activity => Query<ActivityEntity>();
        public EntityQuery<AddressEntity> Address => Query<AddressEntity>();
        public EntityQuery<BankFeedAccountEntity> BankFeedAccount => Query<BankFeedAccountEntity>();
        public EntityQuery<BankFeedTransactionEntity> BankFeedTransaction => Query<BankFeedTransactionEntity>();
        public EntityQuery<BankingDetailEntity> BankingDetail => Query<BankingDetailEntity>();
        public EntityQuery<BusinessEventEntity> BusinessEvent => Query<BusinessEventEntity>();
        public EntityQuery<BusinessEventLineEntity> BusinessEventLine => Query<BusinessEventLineEntity>();
        public EntityQuery<CardEntity> Card => Query<CardEntity>();
        public EntityQuery<CardAddressEntity> CardAddress => Query<CardAddressEntity>();
        public EntityQuery<CardBalanceAndHistoryEntity> CardBalanceAndHistory => Query<CardBalanceAndHistoryEntity>();
        public EntityQuery<CardCustomFieldValueEntity> CardCustomFieldValue => Query<CardCustomFieldValueEntity>();
        public EntityQuery<CardCustomListValueEntity> CardCustomListValue => Query<CardCustomListValueEntity>();
        public EntityQuery<CardImageEntity> CardImage => Query<CardImageEntity>();
        public EntityQuery<CardTagMappingEntity> CardTagMapping => Query<CardTagMappingEntity>();
        public EntityQuery<CategoryEntity> Category => Query<CategoryEntity>();
        public EntityQuery<CommentEntity> Comment => Query<CommentEntity>();
        public EntityQuery<CompanyDefaultAccountEntity> CompanyDefaultAccount => Query<CompanyDefaultAccountEntity>();
        public EntityQuery<CompanyInfoEntity> CompanyInfo => Query<CompanyInfoEntity>();
        public EntityQuery<CompanyPreferenceEntity> CompanyPreference => Query<CompanyPreferenceEntity>();
        public EntityQuery<CompanySendEmailProfileEntity> CompanySendEmailProfile => Query<CompanySendEmailProfileEntity>();
        public EntityQuery<CurrencyEntity> Currency => Query<CurrencyEntity>();
        public EntityQuery<CustomFormEntity> CustomForm => Query<CustomFormEntity>();
        public EntityQuery<CustomListEntity> CustomList => Query<CustomListEntity>();
        public EntityQuery<CustomListValueEntity> CustomListValue => Query<CustomListValueEntity>();
        public EntityQuery<CustomerSellingDetailEntity> CustomerSellingDetail => Query<CustomerSellingDetailEntity>();
        public EntityQuery<EmployeePayrollDetailEntity> EmployeePayrollDetail => Query<EmployeePayrollDetailEntity>();
        public EntityQuery<EmployeePayAllocationEntity> EmployeePayAllocation => Query<EmployeePayAllocationEntity>();
        public EntityQuery<EmployeeStandardPayLineEntity> EmployeeStandardPayLine => Query<EmployeeStandardPayLineEntity>();
        public EntityQuery<EntitlementAccrualEntity> EntitlementAccrual => Query<EntitlementAccrualEntity>();
        public EntityQuery<EmploymentClassificationEntity> EmploymentClassification => Query<EmploymentClassificationEntity>();
        public EntityQuery<EventPropertyEntity> EventProperty => Query<EventPropertyEntity>();
        public EntityQuery<FormTemplateSettingEntity> FormTemplateSetting => Query<FormTemplateSettingEntity>();
        public EntityQuery<InventoryTransactionEntity> InventoryTransaction => Query<InventoryTransactionEntity>();
        public EntityQuery<InvoicePaymentScheduleEntity> InvoicePaymentSchedule => Query<InvoicePaymentScheduleEntity>();
        public EntityQuery<ItemEntity> Item => Query<ItemEntity>();
        public EntityQuery<JobEntity> Job => Query<JobEntity>();
        public EntityQuery<JobBudgetEntity> JobBudget => Query<JobBudgetEntity>();
        public EntityQuery<JobRegisterEntity> JobRegister => Query<JobRegisterEntity>();
        public EntityQuery<JournalLineEntity> JournalLine => Query<JournalLineEntity>();
        public EntityQuery<JournalTransactionEntity> JournalTransaction => Query<JournalTransactionEntity>();
        public EntityQuery<LinkedPayrollCategoryEntity> LinkedPayrollCategory => Query<LinkedPayrollCategoryEntity>();
        public EntityQuery<LocationEntity> Location => Query<LocationEntity>();
        public EntityQuery<PaymentDetailEntity> PaymentDetail => Query<PaymentDetailEntity>();
        public EntityQuery<PaymentMethodEntity> PaymentMethod => Query<PaymentMethodEntity>();
        public EntityQuery<PaymentTermsEntity> PaymentTerms => Query<PaymentTermsEntity>();
        public EntityQuery<PayrollCategoryEntity> PayrollCategory => Query<PayrollCategoryEntity>();
        public EntityQuery<PayrollCategoryExemptionEntity> PayrollCategoryExemption => Query<PayrollCategoryExemptionEntity>();
        public EntityQuery<PriceLevelEntity> PriceLevel => Query<PriceLevelEntity>();
        public EntityQuery<ProfitSplitEntity> ProfitSplit => Query<ProfitSplitEntity>();
        public EntityQuery<ProfitSplitAllocationEntity> ProfitSplitAllocation => Query<ProfitSplitAllocationEntity>();
        public EntityQuery<PurchaseOrderEntity> PurchaseOrder => Query<PurchaseOrderEntity>();
        public EntityQuery<PurchaseOrderPropertyEntity> PurchaseOrderProperty => Query<PurchaseOrderPropertyEntity>();
        public EntityQuery<ReferralSourceEntity> ReferralSource => Query<ReferralSourceEntity>();
        public EntityQuery<RoleEntity> Role => Query<RoleEntity>();
        public EntityQuery<SaleOrderEntity> SaleOrder => Query<SaleOrderEntity>();
        public EntityQuery<SaleQuoteEntity> SaleQuote => Query<SaleQuoteEntity>();
        public EntityQuery<ShippingMethodEntity> ShippingMethod => Query<ShippingMethodEntity>();
        public EntityQuery<SuperannuationFundEntity> SuperannuationFund => Query<SuperannuationFundEntity>();
        public EntityQuery<SupplierBuyingDetailEntity> SupplierBuyingDetail => Query<SupplierBuyingDetailEntity>();
        public EntityQuery<SupplierPaymentDetailEntity> SupplierPaymentDetail => Query<SupplierPaymentDetailEntity>();
        public EntityQuery<TagEntity> Tag => Query<TagEntity>();
        public EntityQuery<TaxCodeEntity> TaxCode => Query<TaxCodeEntity>();
        public EntityQuery<TaxCodeCollectedAccountEntity> TaxCodeCollectedAccount => Query<TaxCodeCollectedAccountEntity>();
        public EntityQuery<TaxCodePaidAccountEntity> TaxCodePaidAccount => Query<TaxCodePaidAccountEntity>();
        public EntityQuery<TaxTableEntity> TaxTable => Query<TaxTableEntity>();
        public EntityQuery<TaxTransactionEntity> TaxTransaction => Query<TaxTransactionEntity>();
        public EntityQuery<TaxTransactionComponentEntity> TaxTransactionComponent => Query<TaxTransactionComponentEntity>();
        public EntityQuery<TermEntity> Term => Query<TermEntity>();
        public EntityQuery<TransactableEntity> Transactable => Query<TransactableEntity>();
    }
}
