// Stand-in for Huxley's generated LLBLGen relation classes: the one table of relations between the entities.
// The prefetch paths (XxxEntity.PrefetchPathYyy) follow it; rows of the company file use these FK field names.
//   One<A, B>(nav, fk)  : A.fk holds B.RecordId          A.nav is a single B
//   Many<A, B>(nav, fk) : B.fk holds A.RecordId          A.nav is a collection of B
//   Back<A, B>(nav, fk) : B.fk holds A.RecordId          A.nav is the single B that points at A
//   Ref<A, B>(nav, x, y) : A.x equals B.y                A.nav is the single B whose y is A.x
// Every entity's primary key is RecordId (int). Row values: numbers, true/false, ISO dates, byte[] (ChangeCtr) as base64,
// Guid fields (Uid) as their text. Currency rows name their code Code (CurrencyFields.Code).
// Rows the adapter's queries expect to find (they dereference these without a null check):
//   a Card has one CardBalanceAndHistory (CardId); a CardAddress has its Address; an AccountBankDetail has its
//   BankingDetail; a TaxCode has one TaxCodeCollectedAccount and one TaxCodePaidAccount (TaxCodeId; AccountRecordId may be null).
//   Version 2 reads the one CompanyPreference row and the one CompanyInfo row, and the Uid of the rows it lists.
//   Version 2 wave 2: the category register joins each JournalLine to its Account, JournalTransaction, that transaction's
//   BusinessEvent and the event's Category (lines without them are left out) and reads Account.Uid, Category.Uid and the
//   lines' ChangeCtr; a reversed or changed JournalTransaction names the first of its group in GroupId (null for the first).
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses
{
    public static class EntityRelations
    {
        public static readonly EntityRelation[] All =
        {
            One<AccountEntity, TaxCodeEntity>                          ("TaxCode", "TaxCodeRecordId"),                               // Account.TaxCodeRecordId -> TaxCode.RecordId
            One<AccountEntity, AccountEntity>                          ("Account", "ParentPtr"),                                     // Account.ParentPtr -> Account.RecordId
            Many<AccountEntity, AccountBalanceEntity>                  ("AccountBalances", "AccountRecordId"),                       // AccountBalance.AccountRecordId -> Account.RecordId
            Many<AccountEntity, AccountBankDetailEntity>               ("AccountBankDetails", "AccountRecordId"),                    // AccountBankDetail.AccountRecordId -> Account.RecordId
            One<AccountEntity, CurrencyEntity>                         ("Currency", "ForeignCurrencyId"),                            // Account.ForeignCurrencyId -> Currency.RecordId
            One<AccountRegisterEntity, AccountEntity>                  ("Account", "AccountId"),                                     // AccountRegister.AccountId -> Account.RecordId
            One<AccountBankDetailEntity, BankingDetailEntity>          ("BankingDetail", "BankingDetailRecordId"),                   // AccountBankDetail.BankingDetailRecordId -> BankingDetail.RecordId
            One<BusinessEventEntity, CategoryEntity>                   ("Category", "CategoryId"),                                   // BusinessEvent.CategoryId -> Category.RecordId
            Many<BusinessEventEntity, BusinessEventLineEntity>         ("BusinessEventLinesUsingParent", "ParentId"),                // BusinessEventLine.ParentId -> BusinessEvent.RecordId
            Many<BusinessEventEntity, EventPropertyEntity>             ("EventProperties", "BusinessEventId"),                       // EventProperty.BusinessEventId -> BusinessEvent.RecordId
            One<BusinessEventLineEntity, AccountEntity>                ("Account", "AccountId"),                                     // BusinessEventLine.AccountId -> Account.RecordId
            One<BusinessEventLineEntity, JobEntity>                    ("Job", "JobId"),                                             // BusinessEventLine.JobId -> Job.RecordId
            Back<BusinessEventLineEntity, TaxTransactionEntity>        ("TaxTransaction", "BusinessEventLineId"),                    // TaxTransaction.BusinessEventLineId -> BusinessEventLine.RecordId
            Many<CardEntity, CardAddressEntity>                        ("CardAddresses", "CardRecordId"),                            // CardAddress.CardRecordId -> Card.RecordId
            Many<CardEntity, CardBalanceAndHistoryEntity>              ("CardBalanceAndHistories", "CardId"),                        // CardBalanceAndHistory.CardId -> Card.RecordId
            Many<CardEntity, CardCustomFieldValueEntity>               ("CardCustomFieldValues", "CardRecordId"),                    // CardCustomFieldValue.CardRecordId -> Card.RecordId
            Many<CardEntity, CardCustomListValueEntity>                ("CardCustomListValues", "CardRecordId"),                     // CardCustomListValue.CardRecordId -> Card.RecordId
            Many<CardEntity, CardTagMappingEntity>                     ("CardTagMappings", "CardRecordId"),                          // CardTagMapping.CardRecordId -> Card.RecordId
            Many<CardEntity, TaxCodeEntity>                            ("TaxCodes", "LinkedCardId"),                                 // TaxCode.LinkedCardId -> Card.RecordId
            Many<CardEntity, CustomerSellingDetailEntity>              ("CustomerSellingDetailsUsingCustomer", "CustomerId"),        // CustomerSellingDetail.CustomerId -> Card.RecordId
            Many<CardEntity, SupplierBuyingDetailEntity>               ("SupplierBuyingDetails", "SupplierId"),                      // SupplierBuyingDetail.SupplierId -> Card.RecordId
            Many<CardEntity, SupplierPaymentDetailEntity>              ("SupplierPaymentDetails", "SupplierId"),                     // SupplierPaymentDetail.SupplierId -> Card.RecordId
            One<CardAddressEntity, AddressEntity>                      ("Address", "AddressRecordId"),                               // CardAddress.AddressRecordId -> Address.RecordId
            One<CardCustomListValueEntity, CustomListValueEntity>      ("CustomListValue", "CustomListValueId"),                     // CardCustomListValue.CustomListValueId -> CustomListValue.RecordId
            One<CardTagMappingEntity, TagEntity>                       ("Tag", "TagRecordId"),                                       // CardTagMapping.TagRecordId -> Tag.RecordId
            One<CompanyDefaultAccountEntity, AccountEntity>            ("Account", "AccountRecordId"),                               // CompanyDefaultAccount.AccountRecordId -> Account.RecordId
            One<CompanyPreferenceEntity, PriceLevelEntity>             ("PriceLevel", "PriceLevelId"),                               // CompanyPreference.PriceLevelId -> PriceLevel.RecordId
            One<CompanyPreferenceEntity, TaxCodeEntity>                ("TaxCodeUsingDefaultCustomerTaxStatus", "DefaultCustomerTaxStatusId"),// CompanyPreference.DefaultCustomerTaxStatusId -> TaxCode.RecordId
            One<CompanyPreferenceEntity, TaxCodeEntity>                ("TaxCodeUsingDefaultCustomerFreight", "DefaultCustomerFreightId"),// CompanyPreference.DefaultCustomerFreightId -> TaxCode.RecordId
            One<CompanyPreferenceEntity, TaxCodeEntity>                ("TaxCodeUsingDefaultSupplierTaxStatus", "DefaultSupplierTaxStatusId"),// CompanyPreference.DefaultSupplierTaxStatusId -> TaxCode.RecordId
            One<CompanyPreferenceEntity, TaxCodeEntity>                ("TaxCodeUsingDefaultSupplierFreight", "DefaultSupplierFreightId"),// CompanyPreference.DefaultSupplierFreightId -> TaxCode.RecordId
            One<CompanyPreferenceEntity, CompanySendEmailProfileEntity>("CompanySendEmailProfile", "CompanySendEmailProfileId"),     // CompanyPreference.CompanySendEmailProfileId -> CompanySendEmailProfile.RecordId
            One<CustomListValueEntity, CustomListEntity>               ("CustomList", "CustomListRecordId"),                         // CustomListValue.CustomListRecordId -> CustomList.RecordId
            One<CustomerSellingDetailEntity, TaxCodeEntity>            ("TaxCode", "TaxCodeId"),                                     // CustomerSellingDetail.TaxCodeId -> TaxCode.RecordId
            One<CustomerSellingDetailEntity, TaxCodeEntity>            ("TaxCodeUsingFreight", "FreightTaxCodeId"),                  // CustomerSellingDetail.FreightTaxCodeId -> TaxCode.RecordId
            One<CustomerSellingDetailEntity, AccountEntity>            ("Account", "IncomeAccountId"),                               // CustomerSellingDetail.IncomeAccountId -> Account.RecordId
            One<CustomerSellingDetailEntity, CommentEntity>            ("Comment", "CommentId"),                                     // CustomerSellingDetail.CommentId -> Comment.RecordId
            One<CustomerSellingDetailEntity, PriceLevelEntity>         ("PriceLevel", "PriceLevelId"),                               // CustomerSellingDetail.PriceLevelId -> PriceLevel.RecordId
            One<CustomerSellingDetailEntity, ShippingMethodEntity>     ("ShippingMethod", "ShippingMethodId"),                       // CustomerSellingDetail.ShippingMethodId -> ShippingMethod.RecordId
            One<CustomerSellingDetailEntity, TermEntity>               ("Term", "TermsId"),                                          // CustomerSellingDetail.TermsId -> Term.RecordId
            One<EmployeePayrollDetailEntity, AccountEntity>            ("Account", "WagesExpenseAccountId"),                         // EmployeePayrollDetail.WagesExpenseAccountId -> Account.RecordId
            One<EmployeePayrollDetailEntity, SuperannuationFundEntity> ("SuperannuationFund", "SuperannuationFundId"),               // EmployeePayrollDetail.SuperannuationFundId -> SuperannuationFund.RecordId
            One<EmployeePayrollDetailEntity, TaxTableEntity>           ("TaxTable", "TaxTableId"),                                   // EmployeePayrollDetail.TaxTableId -> TaxTable.RecordId
            One<JournalLineEntity, AccountEntity>                      ("Account", "AccountRecordId"),                               // JournalLine.AccountRecordId -> Account.RecordId
            One<JournalLineEntity, JobEntity>                          ("Job", "JobId"),                                             // JournalLine.JobId -> Job.RecordId
            One<LocationEntity, AddressEntity>                         ("Address", "AddressId"),                                     // Location.AddressId -> Address.RecordId
            Many<JournalTransactionEntity, JournalLineEntity>          ("JournalLines", "JournalTransactionRecordId"),               // JournalLine.JournalTransactionRecordId -> JournalTransaction.RecordId
            One<SupplierBuyingDetailEntity, TaxCodeEntity>             ("TaxCode", "TaxCodeId"),                                     // SupplierBuyingDetail.TaxCodeId -> TaxCode.RecordId
            One<SupplierBuyingDetailEntity, TaxCodeEntity>             ("TaxCodeUsingFreight", "FreightTaxCodeId"),                  // SupplierBuyingDetail.FreightTaxCodeId -> TaxCode.RecordId
            One<SupplierBuyingDetailEntity, AccountEntity>             ("Account", "ExpenseAccountId"),                              // SupplierBuyingDetail.ExpenseAccountId -> Account.RecordId
            One<SupplierBuyingDetailEntity, CommentEntity>             ("Comment", "CommentId"),                                     // SupplierBuyingDetail.CommentId -> Comment.RecordId
            One<SupplierBuyingDetailEntity, ShippingMethodEntity>      ("ShippingMethod", "ShippingMethodId"),                       // SupplierBuyingDetail.ShippingMethodId -> ShippingMethod.RecordId
            One<SupplierBuyingDetailEntity, TermEntity>                ("Term", "TermsId"),                                          // SupplierBuyingDetail.TermsId -> Term.RecordId
            One<SupplierPaymentDetailEntity, BankingDetailEntity>      ("BankingDetail", "BankingDetailsId"),                        // SupplierPaymentDetail.BankingDetailsId -> BankingDetail.RecordId
            Back<TaxCodeEntity, TaxCodePaidAccountEntity>              ("TaxCodePaidAccount", "TaxCodeId"),                          // TaxCodePaidAccount.TaxCodeId -> TaxCode.RecordId
            Back<TaxCodeEntity, TaxCodeCollectedAccountEntity>         ("TaxCodeCollectedAccount", "TaxCodeId"),                     // TaxCodeCollectedAccount.TaxCodeId -> TaxCode.RecordId
            One<TaxCodeEntity, CardEntity>                             ("Card", "LinkedCardId"),                                     // TaxCode.LinkedCardId -> Card.RecordId
            One<TaxCodeCollectedAccountEntity, AccountEntity>          ("Account", "AccountRecordId"),                               // TaxCodeCollectedAccount.AccountRecordId -> Account.RecordId
            One<TaxCodePaidAccountEntity, AccountEntity>               ("Account", "AccountRecordId"),                               // TaxCodePaidAccount.AccountRecordId -> Account.RecordId
            One<TaxTransactionEntity, TaxCodeEntity>                   ("TaxCode", "TaxCodeId"),                                     // TaxTransaction.TaxCodeId -> TaxCode.RecordId
            Many<TaxTransactionEntity, TaxTransactionComponentEntity>  ("TaxTransactionComponents", "TaxTransactionId"),             // TaxTransactionComponent.TaxTransactionId -> TaxTransaction.RecordId
            One<TaxTransactionComponentEntity, TaxCodeEntity>          ("TaxCode", "TaxCodeId"),                                     // TaxTransactionComponent.TaxCodeId -> TaxCode.RecordId
            One<TransactableEntity, TaxCodeEntity>                     ("TaxCode", "TaxablePurchaseId"),                             // Transactable.TaxablePurchaseId -> TaxCode.RecordId
            Ref<TransactableEntity, AccountTaxCodeEntity>              ("AccountTaxCode", "BuyingDefaultExpenseAccountId", "AccountId"),// Transactable.BuyingDefaultExpenseAccountId = AccountTaxCode.AccountId
            One<BankFeedAccountEntity, AccountEntity>                  ("Account", "AccountId"),                                     // BankFeedAccount.AccountId -> Account.RecordId
            Many<BankFeedAccountEntity, BankFeedTransactionEntity>     ("BankFeedTransactions", "BankFeedAccountId"),                // BankFeedTransaction.BankFeedAccountId -> BankFeedAccount.RecordId
            One<BankFeedTransactionEntity, BankFeedAccountEntity>      ("BankFeedAccount", "BankFeedAccountId"),                     // BankFeedTransaction.BankFeedAccountId -> BankFeedAccount.RecordId
            One<BankFeedTransactionEntity, BusinessEventEntity>        ("BusinessEvent", "BusinessEventId"),                         // BankFeedTransaction.BusinessEventId -> BusinessEvent.RecordId
            Many<CardEntity, CardImageEntity>                          ("CardImages", "CardId"),                                     // CardImage.CardId -> Card.RecordId
            Many<ItemEntity, ItemImageEntity>                          ("ItemImages", "ItemId"),                                     // ItemImage.ItemId -> Item.RecordId
            One<CardEntity, PaymentDetailEntity>                       ("PaymentDetail", "PaymentDetailsId"),                        // Card.PaymentDetailsId -> PaymentDetail.RecordId
            One<CustomerSellingDetailEntity, CardEntity>               ("CardUsingSalesPerson", "SalesPersonId"),                    // CustomerSellingDetail.SalesPersonId -> Card.RecordId
            One<JobEntity, JobEntity>                                  ("Job", "ParentPtr"),                                         // Job.ParentPtr -> Job.RecordId
            One<JobEntity, CardEntity>                                 ("Card", "CustomerCardId"),                                   // Job.CustomerCardId -> Card.RecordId
            One<JobRegisterEntity, JobEntity>                          ("Job", "JobId"),                                             // JobRegister.JobId -> Job.RecordId
            One<JobRegisterEntity, AccountEntity>                      ("Account", "AccountId"),                                     // JobRegister.AccountId -> Account.RecordId
            One<JournalTransactionEntity, BusinessEventEntity>         ("BusinessEvent", "BusinessEventId"),                         // JournalTransaction.BusinessEventId -> BusinessEvent.RecordId
            One<JournalTransactionEntity, JournalTransactionEntity>    ("JournalTransactionUsingGroup", "GroupId"),                  // JournalTransaction.GroupId -> JournalTransaction.RecordId
            One<PaymentDetailEntity, PaymentMethodEntity>              ("PaymentMethod", "PaymentMethodId"),                         // PaymentDetail.PaymentMethodId -> PaymentMethod.RecordId
            One<PaymentDetailEntity, BankingDetailEntity>              ("BankingDetail", "BankingDetailId"),                         // PaymentDetail.BankingDetailId -> BankingDetail.RecordId
            Many<ProfitSplitEntity, ProfitSplitAllocationEntity>       ("ProfitSplitAllocations", "ProfitSplitId"),                  // ProfitSplitAllocation.ProfitSplitId -> ProfitSplit.RecordId
            One<ProfitSplitAllocationEntity, AccountEntity>            ("Account", "PartnerAccountId"),                              // ProfitSplitAllocation.PartnerAccountId -> Account.RecordId
            One<ProfitSplitAllocationEntity, AccountEntity>            ("AccountUsingCurrentEarnings", "CurrentEarningsAccountId"),  // ProfitSplitAllocation.CurrentEarningsAccountId -> Account.RecordId
            One<ProfitSplitAllocationEntity, AccountEntity>            ("AccountUsingRetainedEarnings", "RetainedEarningsAccountId"),// ProfitSplitAllocation.RetainedEarningsAccountId -> Account.RecordId
        };

        /// <summary>A new prefetch path element for the navigator of the entity.</summary>
        public static IPrefetchPathElement2 Path<TEntity>(string navigator) where TEntity : EntityBase2
            => new PrefetchPathElement2(All.Single(r => r.StartEntity == typeof(TEntity) && r.Navigator == navigator));

        private static EntityRelation One<TStart, TEnd>(string navigator, string fkField) => new EntityRelation(typeof(TStart), navigator, typeof(TEnd), fkField, "RecordId", false);
        private static EntityRelation Many<TStart, TEnd>(string navigator, string fkField) => new EntityRelation(typeof(TStart), navigator, typeof(TEnd), "RecordId", fkField, true);
        private static EntityRelation Back<TStart, TEnd>(string navigator, string fkField) => new EntityRelation(typeof(TStart), navigator, typeof(TEnd), "RecordId", fkField, false);
        private static EntityRelation Ref<TStart, TEnd>(string navigator, string startField, string endField) => new EntityRelation(typeof(TStart), navigator, typeof(TEnd), startField, endField, false);
    }
}
