/*
 * Autofac module that registers the version 2 adapter layer: the local application and
 * company-file instantiator, the per-request company file and command context, about a hundred
 * repositories keyed by entity type, and two helpers. Load registers the framework pieces first,
 * then calls RegisterRepositories and RegisterHelpers, then the base Load. Nothing is resolved
 * here; Autofac builds each constructor graph when a consumer resolves a service, so the order of
 * registrations inside each method does not need to follow dependency order. Every registration
 * uses the Autofac default lifetime of instance per dependency, so no instance is shared between
 * consumers unless a caller scopes it.
 */
using Autofac;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Grouping the registrations in one module lets a host add the whole adapter with a single
    /// RegisterModule call; the two helper methods are protected but not virtual, so a subclass can
    /// call them but cannot change what Load itself runs.
    /// </summary>
    public class HuxleyAdapterModule : Module
    {
        /// <summary>
        /// Autofac calls Load once while the container is being built; the registrations made here
        /// take effect only after the builder's Build call.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {   
            // Server/Instantiation FW Registrations
            builder.RegisterType<ApiLocalApplication>().As<IApiApplication>().AsSelf();                     
            // The instantiator is reachable both through ICompanyFileInstantiator and as
            // CompanyFileInstantiatorLocal, and each resolve creates a fresh object.
            builder.RegisterType<CompanyFileInstantiatorLocal>().As<ICompanyFileInstantiator>().AsSelf();

            // Make IApiCompanyFile injectable
            builder.RegisterType<ApiCompanyFile>().As<IApiCompanyFile>();
            // Resolving the concrete ApiCompanyFile goes through whatever IApiCompanyFile resolves
            // to and casts it, so the cast holds only while the winning IApiCompanyFile
            // registration produces an ApiCompanyFile; if it produced another type, this resolve
            // would throw InvalidCastException.
            builder.Register((c) => (ApiCompanyFile)c.Resolve<IApiCompanyFile>());

            // Registered with the default lifetime, so every consumer that takes ICommandContext
            // receives its own new CommandContext rather than a shared one.
            builder.RegisterType<CommandContext>().As<ICommandContext>();

            // Repositories go in before helpers, but because Autofac resolves dependencies lazily
            // the two calls could swap without changing what resolves.
            RegisterRepositories(builder);
            RegisterHelpers(builder);

            // Calling the base after the local registrations keeps the base Module hook in the
            // same Load pass.
            base.Load(builder);
        }

        /// <summary>
        /// Each line maps one concrete repository to a closed generic contract whose first argument
        /// is IApiCompanyFile and, for keyed repositories, whose last argument is string; a
        /// consumer must ask for exactly that closed type, so changing an entity or contract here
        /// changes which constructors can still be satisfied. The Timesheet and AccountBudget
        /// groups below register a query helper, a command helper and an aggregate operation
        /// repository separately, so each part can be swapped on its own.
        /// </summary>
        protected void RegisterRepositories(ContainerBuilder builder)
        {
            // When the same service type is registered more than once, Autofac returns the last
            // registration for a single resolve and all of them for an IEnumerable resolve, which
            // governs what happens if another module also registers any of these contracts.
            builder.RegisterType<AccountRegisterRepository>().As<IReadableRepository<IApiCompanyFile, AccountRegister, string>>();
            // Registered only as IRepository4 of Account, so code that asks for
            // IReadableRepository of Account finds no component from this line.
            builder.RegisterType<AccountRepository>().As<IRepository4<IApiCompanyFile, Account, string>>();
            builder.RegisterType<AccountingPropertiesRepository>().As<IReadableRepository<IApiCompanyFile, AccountingProperties, string>>();
            // Bill line types use the IRepository3 contract while the Bill header on the line
            // after next uses only IReadableRepository, so a consumer must pick the contract that
            // matches the entity it works with.
            builder.RegisterType<BillItemRepository>().As<IRepository3<IApiCompanyFile, BillItem, string>>();
            builder.RegisterType<BillMiscellaneousRepository>().As<IRepository3<IApiCompanyFile, BillMiscellaneous, string>>();
            builder.RegisterType<BillProfessionalRepository>().As<IRepository3<IApiCompanyFile, BillProfessional, string>>();
            // Only the readable contract is exposed for Bill headers; writes for bills are
            // reachable here only through the per-line-type repositories around this line.
            builder.RegisterType<BillRepository>().As<IReadableRepository<IApiCompanyFile, Bill, string>>();
            builder.RegisterType<BillServiceRepository>().As<IRepository3<IApiCompanyFile, BillService, string>>();
            builder.RegisterType<BillReverseInfoRepository>().As<IReadableRepository<IApiCompanyFile, BillReverseInfo, string>>();
            builder.RegisterType<CategoryRegisterRepository>().As<IReadableRepository<IApiCompanyFile, CategoryRegister, string>>();
            builder.RegisterType<CategoryRepository>().As<IRepository4<IApiCompanyFile, Category, string>>();
            // The licence repository has its own contract, generic only over the company file
            // type, rather than one of the entity repository contracts.
            builder.RegisterType<CompanyFileLicenceRepository>().As<ICompanyFileLicenceRepository<IApiCompanyFile>>();
            builder.RegisterType<CompanyPreferencesRepository>().As<IReadableRepository<IApiCompanyFile, CompanyPreferences, string>>();
            builder.RegisterType<CompanyRepository>().As<IReadableRepository<IApiCompanyFile, Company, string>>();
            builder.RegisterType<ContactPhotoRepository>().As<IRepository4<IApiCompanyFile, ContactPhoto, string>>();
            builder.RegisterType<ContactRepository>().As<IReadableRepository<IApiCompanyFile, Contact, string>>();
            builder.RegisterType<ContactRepository>().As<IReadableRepository<IApiCompanyFile, Contact, string>>();
            builder.RegisterType<CreditSettlementRepository>().As<IRepository4<IApiCompanyFile, CreditSettlement, string>>();
            builder.RegisterType<CurrencyRepository>().As<IRepository4<IApiCompanyFile, Currency, string>>();
            builder.RegisterType<CustomerPaymentRepository>().As<IRepository4<IApiCompanyFile, CustomerPayment, string>>();
            builder.RegisterType<CustomerRepository>().As<IRepository4<IApiCompanyFile, Customer, string>>();
            builder.RegisterType<DebitSettlementRepository>().As<IRepository4<IApiCompanyFile, DebitSettlement, string>>();
            builder.RegisterType<EmployeeRepository>().As<IRepository4<IApiCompanyFile, Employee, string>>();
            builder.RegisterType<GeneralJournalRepository>().As<IRepository4<IApiCompanyFile, GeneralJournal, string>>();
            builder.RegisterType<InvoiceItemRepository>().As<IRepository4<IApiCompanyFile, InvoiceItem, string>>();
            // The service is the closed generic InvoiceWithGenericLines of InvoiceLineGeneric; a
            // request for that wrapper with a different line type argument has no match here.
            builder.RegisterType<InvoiceMetaRepository>().As<IReadableRepository<IApiCompanyFile, InvoiceWithGenericLines<InvoiceLineGeneric>, string>>();
            builder.RegisterType<InvoiceMiscellaneousRepository>().As<IRepository4<IApiCompanyFile, InvoiceMiscellaneous, string>>();
            builder.RegisterType<InvoiceProfessionalRepository>().As<IRepository4<IApiCompanyFile, InvoiceProfessional, string>>();
            // Invoice headers are readable only, while the invoice line-type repositories around
            // this line use IRepository4, the contract also used for orders and quotes below.
            builder.RegisterType<InvoiceRepository>().As<IReadableRepository<IApiCompanyFile, Invoice, string>>();
            builder.RegisterType<InvoiceServiceRepository>().As<IRepository4<IApiCompanyFile, InvoiceService, string>>();
            builder.RegisterType<InvoiceTimeBillingRepository>().As<IRepository4<IApiCompanyFile, InvoiceTimeBilling, string>>();
            builder.RegisterType<ItemPhotoRepository>().As<IRepository4<IApiCompanyFile, ItemPhoto, string>>();
            builder.RegisterType<ItemRepository>().As<IRepository4<IApiCompanyFile, Item, string>>();
            builder.RegisterType<JobRegisterRepository>().As<IReadableRepository<IApiCompanyFile, JobRegister, string>>();
            builder.RegisterType<JobRepository>().As<IRepository4<IApiCompanyFile, Job, string>>();
            builder.RegisterType<JournalTransactionRepository>().As<IReadableRepository<IApiCompanyFile, JournalTransaction, string>>();
            builder.RegisterType<LinkedAccountsRepository>().As<IRepository4<IApiCompanyFile, LinkedAccount, string>>();
            builder.RegisterType<PersonalCardRepository>().As<IRepository4<IApiCompanyFile, PersonalCard, string>>();
            builder.RegisterType<SupplierPaymentRepository>().As<IRepository4<IApiCompanyFile, SupplierPayment, string>>();
            builder.RegisterType<SupplierRepository>().As<IRepository4<IApiCompanyFile, Supplier, string>>();
            builder.RegisterType<TaxCodeRepository>().As<IRepository4<IApiCompanyFile, TaxCode, string>>();
            builder.RegisterType<LocationRepository>().As<IReadableRepository<IApiCompanyFile, Location, string>>();
            builder.RegisterType<CustomListRepository>().As<IReadableRepository<IApiCompanyFile, CustomList, string>>();

            // Operation repositories take a request type and a response type instead of a string
            // key, and each is registered beside an IOperationHelper with the same two type
            // arguments, so a change to one side's types should be made to its partner as well.
            builder.RegisterType<EInvoiceEventRepository>().As<IOperationRepository<IApiCompanyFile, EInvoiceEventEntity, EInvoiceEventResponse>>();
            builder.RegisterType<EInvoiceEventOperationHelper>().As<IOperationHelper<EInvoiceEventEntity, EInvoiceEventResponse>>();

            // Bank feeds follow the same repository and helper pairing, matched on BankFeeds and
            // BankFeedsResponse.
            builder.RegisterType<BankFeedsRepository>().As<IOperationRepository<IApiCompanyFile, BankFeeds, BankFeedsResponse>>();
            builder.RegisterType<BankFeedsCommandHelper>().As<IOperationHelper<BankFeeds, BankFeedsResponse>>();

            builder.RegisterType<AutoApprovalRepository>().As<IOperationRepository<IApiCompanyFile, AutoApproval, AutoApprovalResponse>>();
            builder.RegisterType<AutoApprovalCommandHelper>().As<IOperationHelper<AutoApproval, AutoApprovalResponse>>();

            builder.RegisterType<InvoiceEmailRepository>().As<IOperationRepository<IApiCompanyFile, SaleEmail, SaleEmailResponse>>();
            builder.RegisterType<InvoiceEmailOperationHelper>().As<IOperationHelper<SaleEmail, SaleEmailResponse>>();
            
            // Discount calculation for supplier payments is exposed as an operation pair rather
            // than as a keyed repository, so it is reached through IOperationRepository with its
            // response type.
            builder.RegisterType<SupplierPaymentCalculateDiscountsRepository>().As<IOperationRepository<IApiCompanyFile, SupplierPaymentCalculateDiscounts, SupplierPaymentCalculateDiscountsResponse>>();
            builder.RegisterType<SupplierPaymentCalculateDiscountsOperationHelper>().As<IOperationHelper<SupplierPaymentCalculateDiscounts, SupplierPaymentCalculateDiscountsResponse>>();

            builder.RegisterType<CustomerPaymentCalculateDiscountsFeesRepository>().As<IOperationRepository<IApiCompanyFile, CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse>>();
            builder.RegisterType<CustomerPaymentCalculateDiscountsFeesOperationHelper>().As<IOperationHelper<CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse>>();

            builder.RegisterType<InvoiceEmailContentRepository>().As<IReadableRepository<IApiCompanyFile, EmailContent, string>>();

            builder.RegisterType<QuoteEmailContentRepository>().As<IReadableRepository<IApiCompanyFile, SaleQuoteEmailContent, string>>();

            // Customer payments are reachable three ways: the keyed CustomerPayment repository
            // above and the discounts-and-fees and settle-payments operation pairs here, each as a
            // separate component with its own instance.
            builder.RegisterType<CustomerPaymentRecordWithDiscountsAndFeesRepository>().As<IOperationRepository<IApiCompanyFile, CustomerPaymentRecordWithDiscountsAndFees, CustomerPaymentRecordWithDiscountsAndFeesResponse>>();
            builder.RegisterType<CustomerPaymentRecordWithDiscountsAndFeesOperationHelper>().As<IOperationHelper<CustomerPaymentRecordWithDiscountsAndFees, CustomerPaymentRecordWithDiscountsAndFeesResponse>>();

            builder.RegisterType<CustomerPaymentSettlePaymentsRepository>().As<IOperationRepository<IApiCompanyFile, CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse>>();
            builder.RegisterType<CustomerPaymentSettlePaymentsOperationHelper>().As<IOperationHelper<CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse>>();

            // This helper's partner repository is registered two lines down, after the refund
            // repository; pairing is by matching type arguments, not by position, so the
            // interleaving has no effect on resolution.
            builder.RegisterType<InvoiceOnlinePaymentMethodOperationHelper>().As<IOperationHelper<InvoiceOnlinePaymentMethodUpdate, InvoiceOnlinePaymentMethodUpdateResponse>>();
            builder.RegisterType<CustomerPaymentRefundPaymentRepository>().As<IOperationRepository<IApiCompanyFile, CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse>>();
            builder.RegisterType<InvoiceOnlinePaymentMethodRepository>().As<IOperationRepository<IApiCompanyFile, InvoiceOnlinePaymentMethodUpdate, InvoiceOnlinePaymentMethodUpdateResponse>>();
            builder.RegisterType<CustomerPaymentRefundPaymentOperationHelper>().As<IOperationHelper<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse>>();

            builder.RegisterType<SupplierPaymentRecordWithDiscountsAndFeesRepository>().As<IOperationRepository<IApiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>> ();
            builder.RegisterType<SupplierPaymentRecordWithDiscountsAndFeesOperationHelper>().As<IOperationHelper<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>>();

            // Credit and debit refunds use IRepository4 keyed by string, unlike the
            // settlement-style operations above.
            builder.RegisterType<CreditRefundRepository>().As<IRepository4<IApiCompanyFile, CreditRefund, string>>();
            builder.RegisterType<DebitRefundRepository>().As<IRepository4<IApiCompanyFile, DebitRefund, string>>();

            // Bill attachments on the line after next use a separate entity type, so the two
            // attachment repositories never satisfy each other's contract.
            builder.RegisterType<AttachmentRepository>().As<IRepository4<IApiCompanyFile, AttachmentsData, string>>();

            builder.RegisterType<BillAttachmentRepository>().As<IRepository4<IApiCompanyFile, BillAttachmentsData, string>>();

            // Spend and receive money transactions are registered as IRepository3 while transfer
            // money transactions use IRepository4, so the contracts differ within the same family.
            builder.RegisterType<SpendMoneyTxnRepository>().As<IRepository3<IApiCompanyFile, SpendMoneyTxn, string>>();
                       
            // Price matrices are registered as their own IRepository4 entity, separate from the
            // Item repository.
            builder.RegisterType<ItemPriceMatrixRepository>().As<IRepository4<IApiCompanyFile, ItemPriceMatrix, string>>();
            builder.RegisterType<ReceiveMoneyTxnRepository>().As<IRepository3<IApiCompanyFile, ReceiveMoneyTxn, string>>();
            builder.RegisterType<InventoryAdjustmentRepository>().As<IRepository4<IApiCompanyFile, InventoryAdjustment, string>>();
            builder.RegisterType<InventoryBuildRepository>().As<IRepository4<IApiCompanyFile, InventoryBuild, string>>();
            builder.RegisterType<TransferMoneyTxnRepository>().As<IRepository4<IApiCompanyFile, TransferMoneyTxn, string>>();
            
            // The payroll category repository is readable only, while the wage category beside it
            // is exposed through IRepository3; the remaining category kinds in this group are
            // readable only.
            builder.RegisterType<PayrollCategoryRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategory, string>>();
            builder.RegisterType<PayrollCategoryWageRepository>().As<IRepository3<IApiCompanyFile, PayrollCategoryWage, string>>();
            builder.RegisterType<PayrollCategoryEntitlementRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategoryEntitlement, string>>();
            builder.RegisterType<PayrollCategoryDeductionRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategoryDeduction, string>>();
            builder.RegisterType<PayrollCategoryExpenseRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategoryExpense, string>>();
            builder.RegisterType<PayrollCategorySuperannuationRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategorySuperannuation, string>>();
            builder.RegisterType<PayrollCategoryTaxRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategoryTax, string>>();
            builder.RegisterType<PayrollCategoryTaxTableRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategoryTaxTable, string>>();
            // Employee payroll details use IRepository3, matching the payment details and standard
            // pay repositories registered further down.
            builder.RegisterType<EmployeePayrollDetailsRepository>().As<IRepository3<IApiCompanyFile, EmployeePayrollDetails, string>>();
            builder.RegisterType<EmployeePaymentSummaryReportRepository>().As<IReadableRepository<IApiCompanyFile, EmployeePaymentSummaryReport, string>>();
            builder.RegisterType<TaxCodeSummaryRepository>().As<IReadableRepository<IApiCompanyFile, TaxCodeSummary, string>>();
            builder.RegisterType<PayrollCategorySummaryRepository>().As<IReadableRepository<IApiCompanyFile, PayrollCategorySummary, string>>();
            
            // The report and summary entities here are registered against the readable contract
            // only.
            builder.RegisterType<BalanceSheetSummaryRepository>().As<IReadableRepository<IApiCompanyFile, BalanceSheetSummary, string>>();
            builder.RegisterType<ProfitAndLossSummaryRepository>().As<IReadableRepository<IApiCompanyFile, ProfitAndLossSummary, string>>();
            builder.RegisterType<JournalTransactionHistoryRepository>().As<IReadableRepository<IApiCompanyFile, JournalTransactionHistory, string>>();
            // Activities use IRepository3 while activity slips use IRepository4, so code that
            // handles both must depend on two different contract shapes.
            builder.RegisterType<ActivityRepository>().As<IRepository3<IApiCompanyFile, Activity, string>>();
            builder.RegisterType<ActivitySlipRepository>().As<IRepository4<IApiCompanyFile, ActivitySlip, string>>();
            builder.RegisterType<PayrollSuperannuationFundRepository>().As<IRepository4<IApiCompanyFile, PayrollSuperannuationFund, string>>();
            builder.RegisterType<PayrollEmploymentClassificationRepository>().As<IReadableRepository<IApiCompanyFile, PayrollEmploymentClassification, string>>();

            // Reads
            builder.RegisterType<TimesheetRepositoryQueryHelper>().As<ITimesheetRepositoryQueryHelper>();

            // Writes
            builder.RegisterType<TimesheetRepositoryCommandHelper>().As<ITimesheetRepositoryCommandHelper>();

            // Aggregate
            builder.RegisterType<TimesheetRepository>().As<IOperationRepository<IApiCompanyFile, Timesheet, Timesheet>>();


            builder.RegisterType<StatementRepository>().As<IReadableRepository<IApiCompanyFile, Statement, string>>();

            builder.RegisterType<StatementRepository>().As<IReadableRepository<IApiCompanyFile, Statement, string>>();

            // Payroll advice is exposed as readable only, keyed by string like the other readable
            // repositories.
            builder.RegisterType<EmployeePayrollAdviceRepository>().As<IReadableRepository<IApiCompanyFile, EmployeePayrollAdvice, string>>();

            // Order headers are readable only; the five order line types that follow each have
            // their own IRepository4 registration.
            builder.RegisterType<OrderRepository>().As<IReadableRepository<IApiCompanyFile, Order, string>>();

            builder.RegisterType<OrderServiceRepository>().As<IRepository4<IApiCompanyFile, OrderService, string>>();
            builder.RegisterType<OrderItemRepository>().As<IRepository4<IApiCompanyFile, OrderItem, string>>();
            builder.RegisterType<OrderMiscellaneousRepository>().As<IRepository4<IApiCompanyFile, OrderMiscellaneous, string>>();
            builder.RegisterType<OrderProfessionalRepository>().As<IRepository4<IApiCompanyFile, OrderProfessional, string>>();
            builder.RegisterType<OrderTimeBillingRepository>().As<IRepository4<IApiCompanyFile, OrderTimeBilling, string>>();


            // Form templates are readable only and are not tied to a specific sale or purchase
            // entity in this registration.
            builder.RegisterType<FormTemplateRepository>().As<IReadableRepository<IApiCompanyFile, FormTemplate, string>>();
            
            // Purchase orders repeat the header-plus-line-type layout of bills and orders, with a
            // readable header, IRepository4 line types, and a readable reverse-info entity.
            builder.RegisterType<PurchaseOrderRepository>().As<IReadableRepository<IApiCompanyFile, PurchaseOrder, string>>();
            builder.RegisterType<PurchaseOrderServiceRepository>().As<IRepository4<IApiCompanyFile, PurchaseOrderService, string>>();
            builder.RegisterType<PurchaseOrderItemRepository>().As<IRepository4<IApiCompanyFile, PurchaseOrderItem, string>>();
            builder.RegisterType<PurchaseOrderProfessionalRepository>().As<IRepository4<IApiCompanyFile, PurchaseOrderProfessional, string>>();
            builder.RegisterType<PurchaseOrderMiscellaneousRepository>().As<IRepository4<IApiCompanyFile, PurchaseOrderMiscellaneous, string>>();
            // Reverse info for purchase orders is a separate readable entity, mirroring
            // BillReverseInfo registered earlier.
            builder.RegisterType<PurchaseOrderReverseInfoRepository>().As<IReadableRepository<IApiCompanyFile, PurchaseOrderReverseInfo, string>>();

            // Employee payment details and standard pay use IRepository3 keyed by string.
            builder.RegisterType<EmployeePaymentDetailsRepository>().As<IRepository3<IApiCompanyFile, EmployeePaymentDetails, string>>();
            builder.RegisterType<EmployeeStandardPayRepository>().As<IRepository3<IApiCompanyFile, EmployeeStandardPay, string>>();
            
            // Reads
            builder.RegisterType<AccountBudgetRepositoryQueryHelper>().As<IAccountBudgetRepositoryQueryHelper>();

            // Writes
            builder.RegisterType<AccountBudgetRepositoryCommandHelper>().As<IAccountBudgetRepositoryCommandHelper>();

            // Aggregate
            builder.RegisterType<AccountBudgetRepository>().As<IOperationRepository<IApiCompanyFile, AccountBudget, AccountBudget>>();
            // Job budgets are a keyed IRepository4, unlike account budgets just above, which go
            // through an operation repository whose request and response are both AccountBudget.
            builder.RegisterType<JobBudgetRepository>().As<IRepository4<IApiCompanyFile, JobBudget, string>>();
            builder.RegisterType<BankAccountRepository>().As<IReadableRepository<IApiCompanyFile, BankingAccount, string>>();
            builder.RegisterType<ProfitLossDistributionRepository>().As<IReadableRepository<IApiCompanyFile, ProfitLossDistribution, string>>();

            // Quotes use a readable header with IRepository4 line types, the same layout as
            // invoices and orders.
            builder.RegisterType<QuoteRepository>().As<IReadableRepository<IApiCompanyFile, Quote, string>>();
            builder.RegisterType<QuoteItemRepository>().As<IRepository4<IApiCompanyFile, QuoteItem, string>>();
            builder.RegisterType<QuoteMiscellaneousRepository>().As<IRepository4<IApiCompanyFile, QuoteMiscellaneous, string>>();
            builder.RegisterType<QuoteServiceRepository>().As<IRepository4<IApiCompanyFile, QuoteService, string>>();
            builder.RegisterType<QuoteProfessionalRepository>().As<IRepository4<IApiCompanyFile, QuoteProfessional, string>>();
            builder.RegisterType<QuoteTimeBillingRepository>().As<IRepository4<IApiCompanyFile, QuoteTimeBilling, string>>();

            // Statement invoices and statement activities are separate IRepository4 entities,
            // distinct from the readable Statement repository.
            builder.RegisterType<StatementInvoiceRepository>().As<IRepository4<IApiCompanyFile, StatementInvoice, string>>();
            builder.RegisterType<StatementActivityRepository>().As<IRepository4<IApiCompanyFile, StatementActivity, string>>();

            // Users and system users are distinct entities, each with its own IRepository3
            // registration.
            builder.RegisterType<UserRepository>().As<IRepository3<IApiCompanyFile, User, string>>();
            builder.RegisterType<SystemUserRepository>().As<IRepository3<IApiCompanyFile, SystemUser, string>>();

            // Roles are registered against the readable contract only.
            builder.RegisterType<RoleRepository>().As<IReadableRepository<IApiCompanyFile, Role, string>>();

            // Purchase quote line types are registered as IRepository4; no header repository for
            // purchase quotes appears in this module.
            builder.RegisterType<PurchaseQuoteServiceRepository>().As<IRepository4<IApiCompanyFile, PurchaseQuoteService, string>>();
            builder.RegisterType<PurchaseQuoteItemRepository>().As<IRepository4<IApiCompanyFile, PurchaseQuoteItem, string>>();
            builder.RegisterType<PurchaseQuoteProfessionalRepository>().As<IRepository4<IApiCompanyFile, PurchaseQuoteProfessional, string>>();

            // Employee payments use IRepository4, while the summary variants below each get their
            // own entity type.
            builder.RegisterType<EmployeePaymentRepository>().As<IRepository4<IApiCompanyFile, EmployeePayment, string>>();

            // The report is readable only, keyed by string.
            builder.RegisterType<NZGSTReportRepository>().As<IReadableRepository<IApiCompanyFile, NZGSTReport, string>>();

            // These types are qualified with the PayrollEmployeePayment namespace because that
            // namespace is not among the using directives; each summary variant and its amended
            // form is a separate entity with its own IRepository4.
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryINBRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryINB, string>>();
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryETPRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryETP, string>>();
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryLHRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryLH, string>>();
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryFBTRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryFBT, string>>();
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryINBAmendedRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryINBAmended, string>>();
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryETPAmendedRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryETPAmended, string>>();
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryLHAmendedRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryLHAmended, string>>();
            builder.RegisterType<Version2.PayrollEmployeePayment.EmployeePaymentSummaryFBTAmendedRepository>().As<IRepository4<IApiCompanyFile, EmployeePaymentSummaryFBTAmended, string>>();
            // The coding summary is registered for the month entity, so callers ask for
            // TransactionCodingSummaryMonth rather than a generic summary type.
            builder.RegisterType<TransactionCodingSummaryRepository>().As<IReadableRepository<IApiCompanyFile, TransactionCodingSummaryMonth, string>>();
            builder.RegisterType<BankReconciliationReportRepository>().As<IReadableRepository<IApiCompanyFile, BankReconciliationReport, string>>();
            // Partner registration is an operation pair, with the helper on the next line sharing
            // the PartnerRegistration and PartnerRegistrationResponse arguments.
            builder.RegisterType<PartnerRegistrationRepository>().As<IOperationRepository<IApiCompanyFile, PartnerRegistration, PartnerRegistrationResponse>>();
            builder.RegisterType<PartnerRegistrationCommandHelper>().As<IOperationHelper<PartnerRegistration, PartnerRegistrationResponse>>();
            // Price level details are readable only, keyed by string.
            builder.RegisterType<PriceLevelDetailRepository>().As<IReadableRepository<IApiCompanyFile, PriceLevelDetail, string>>();

        }

        /// <summary>
        /// The helpers are registered last, but because Autofac resolves them only when a consumer
        /// is built, any repository above that depends on them still resolves.
        /// </summary>
        protected void RegisterHelpers(ContainerBuilder builder)
        {
            // Each consumer of ISurrogateKeyHelper or IMultiCurrencyHelper gets a new instance,
            // since neither registration sets a lifetime.
            builder.RegisterType<SurrogateKeyHelper>().As<ISurrogateKeyHelper>();
            builder.RegisterType<MultiCurrencyHelper>().As<IMultiCurrencyHelper>();
        }
    }
}
