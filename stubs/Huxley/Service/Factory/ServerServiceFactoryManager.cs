// Stand-in for Huxley's service factory manager: the business services of a company file, by service interface.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.EmailLimit;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Features;
using VALNEVIK.Huxley.API.Services.Forms;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.BusinessLayer.Services;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.Reporting;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax;
using VALNEVIK.Huxley.Report.API.Services;
using VALNEVIK.Huxley.RF.API.Core.Services.FormDataModelFactory;
using VALNEVIK.Huxley.Services.API.EntityServices;

namespace VALNEVIK.Huxley.Service.Factory
{
    public interface IServiceFactoryManager
    {
        T CreateService<T>(ICompanyFile companyFile);
    }

    public sealed class ServerServiceFactoryManager : IServiceFactoryManager
    {
        private static readonly Dictionary<Type, Func<CompanyFile, object>> Factories = new Dictionary<Type, Func<CompanyFile, object>>
        {
            [typeof(ICardService)] = cf => new CardService(cf),
            [typeof(IJobService)] = cf => new JobService(cf),
            [typeof(IJobBudgetService)] = cf => new JobBudgetService(cf),
            [typeof(IAccountBudgetService)] = cf => new AccountBudgetService(cf),
            [typeof(ICategoryService)] = cf => new CategoryService(cf),
            [typeof(ILinkedAccountService)] = cf => new LinkedAccountService(cf),
            [typeof(ITaxCodeService)] = cf => new TaxCodeService(cf),
            [typeof(IAccountService)] = cf => new AccountService(cf),
            [typeof(IGeneralAccountingService)] = cf => new GeneralAccountingService(cf),
            [typeof(IGeneralAccountingServiceLocalTax)] = cf => new GeneralAccountingService(cf),
            [typeof(ICashPaymentService)] = cf => new CashPaymentService(cf),
            [typeof(ICashPaymentServiceLocalTax)] = cf => new CashPaymentService(cf),
            [typeof(ICashReceiptService)] = cf => new CashReceiptService(cf),
            [typeof(ICashReceiptServiceLocalTax)] = cf => new CashReceiptService(cf),
            [typeof(ISaleEventService)] = cf => new SaleEventService(cf),
            [typeof(ISaleEventServiceLocalTax)] = cf => new SaleEventService(cf),
            [typeof(ITaxServiceLocal)] = cf => new TaxServiceLocal(cf),
            [typeof(ISaleOrderService)] = cf => new SaleOrderService(cf),
            [typeof(ISaleOrderServiceLocalTax)] = cf => new SaleOrderService(cf),
            [typeof(ISaleQuoteService)] = cf => new SaleQuoteService(cf),
            [typeof(ISaleQuoteServiceLocalTax)] = cf => new SaleQuoteService(cf),
            [typeof(ISaleContainerService)] = cf => new SaleContainerService(cf),
            [typeof(IPurchaseEventService)] = cf => new PurchaseEventService(cf),
            [typeof(IPurchaseEventServiceLocalTax)] = cf => new PurchaseEventService(cf),
            [typeof(IIntPurchaseEventService)] = cf => new PurchaseEventService(cf),
            [typeof(IPurchaseContainerService)] = cf => new PurchaseContainerService(cf),
            [typeof(IPurchaseOrderService)] = cf => new PurchaseOrderService(cf),
            [typeof(IPurchaseOrderServiceLocalTax)] = cf => new PurchaseOrderService(cf),
            [typeof(IPayBillEventService)] = cf => new PayBillEventService(cf),
            [typeof(IPayBillContainerService)] = cf => new PayBillContainerService(cf),
            [typeof(IIntSettlePurchaseReturnEventService)] = cf => new SettlePurchaseReturnEventService(cf),
            [typeof(ISAPISettlePurchaseReturnEventService)] = cf => new SettlePurchaseReturnEventService(cf),
            [typeof(IApplyToPurchaseContainerService)] = cf => new ApplyToPurchaseContainerService(cf),
            [typeof(IReceiveRefundEventService)] = cf => new ReceiveRefundEventService(cf),
            [typeof(IOnlinePaymentSettingsContainerService)] = cf => new OnlinePaymentSettingsContainerService(cf),
            [typeof(IEmailLimitService)] = cf => new EmailLimitService(cf),
            [typeof(IFormTemplateSettingsService)] = cf => new FormTemplateSettingsService(cf),
            [typeof(ICustomEmailContentService)] = cf => new CustomEmailContentService(cf),
            [typeof(IAttachmentService)] = cf => new AttachmentService(cf),
            [typeof(ISpendMoneyContainerService)] = cf => new SpendMoneyContainerService(cf),
            [typeof(IReceiveMoneyContainerService)] = cf => new ReceiveMoneyContainerService(cf),
            [typeof(ITransferMoneyEventService)] = cf => new TransferMoneyEventService(cf),
            [typeof(ITransferMoneyEventContainerService)] = cf => new TransferMoneyEventContainerService(cf),
            [typeof(API.ApplicationServices.Container.IBankFeedsInsertTransactionContainerService)] = cf => new BankFeedsInsertTransactionContainerService(cf),
            [typeof(IBankFeedsMatchTransactionContainerService)] = cf => new BankFeedsMatchTransactionContainerService(cf),
            [typeof(Presentation.API.IPresentationBankingReportsService)] = cf => new PresentationBankingReportsService(cf),
            [typeof(IRecordJournalContainerService)] = cf => new RecordJournalContainerService(cf),
            [typeof(IRoleService)] = cf => new RoleService(cf),
            [typeof(IUserService)] = cf => new UserService(cf),
            [typeof(ISAPIUserService)] = cf => new UserService(cf),
            [typeof(ICompanyPreferencesService)] = cf => new CompanyPreferencesService(cf),
            [typeof(ICompanySettingsService)] = cf => new CompanySettingsService(cf),
            [typeof(ICurrencyService)] = cf => new CurrencyService(cf),
            [typeof(ICustomFieldService)] = cf => new CustomFieldService(cf),
            [typeof(ICustomListService)] = cf => new CustomListService(cf),
            [typeof(ICustomListValueService)] = cf => new CustomListValueService(cf),
            [typeof(ICommentService)] = cf => new CommentService(cf),
            [typeof(IEmployeePayrollDetailsService)] = cf => new EmployeePayrollDetailsService(cf),
            [typeof(IWagesPayrollCategoryService)] = cf => new WagesPayrollCategoryService(cf),
            [typeof(ISuperannuationFundService)] = cf => new SuperannuationFundService(cf),
            [typeof(IPayrollSettingsService)] = cf => new PayrollSettingsService(cf),
            [typeof(IEmployeePaymentSummaryService)] = cf => new EmployeePaymentSummaryService(cf),
            [typeof(IPaymentMethodService)] = cf => new PaymentMethodService(cf),
            [typeof(IReferralSourceService)] = cf => new ReferralSourceService(cf),
            [typeof(IShippingMethodService)] = cf => new ShippingMethodService(cf),
            [typeof(ILocationService)] = cf => new LocationService(cf),
            [typeof(IFeatureToggleContainerService)] = cf => new FeatureToggleContainerService(cf),
            [typeof(ICompanyPropertyService)] = cf => new CompanyPropertyService(cf),
            [typeof(ICompanyService)] = cf => new CompanyService(cf),
            [typeof(IFormService)] = cf => new FormService(cf),
            [typeof(IFormDataModelFactoryService)] = cf => new FormDataModelFactoryService(cf),
            [typeof(IItemService)] = cf => new ItemService(cf),
            [typeof(IItemContainerService)] = cf => new ItemContainerService(cf),
            [typeof(IInventoryAdjustmentEventService)] = cf => new InventoryAdjustmentEventService(cf),
            [typeof(IBuildItemEventService)] = cf => new BuildItemEventService(cf),
            [typeof(ISAPISaleEventService)] = cf => new SaleEventService(cf),
            [typeof(ISAPICashReceiptEventService)] = cf => new CashReceiptService(cf),
            [typeof(ISAPICashPaymentEventService)] = cf => new CashPaymentService(cf),
            [typeof(IReceivePaymentEventService)] = cf => new ReceivePaymentEventService(cf),
            [typeof(ISAPIReceivePaymentEventService)] = cf => new ReceivePaymentEventService(cf),
            [typeof(ISettleSaleReturnEventService)] = cf => new SettleSaleReturnEventService(cf),
            [typeof(IPayRefundEventService)] = cf => new PayRefundEventService(cf),
            [typeof(ISAPIPayRefundEventService)] = cf => new PayRefundEventService(cf),
            [typeof(IReceivePaymentContainerService)] = cf => new ReceivePaymentContainerService(cf),
            [typeof(IApplyToSaleContainerService)] = cf => new ApplyToSaleContainerService(cf),
            [typeof(ICustomerRefundContainerService)] = cf => new CustomerRefundContainerService(cf),
            [typeof(IPrepareBankDepositContainerService)] = cf => new PrepareBankDepositContainerService(cf),
            [typeof(IBASLinkOptionsService)] = cf => new BASLinkOptionsService(cf),
            [typeof(IPresentationAccountsReportsService)] = cf => new ReportServices(cf),
            [typeof(IPresentationSBEReportsService)] = cf => new ReportServices(cf),
            [typeof(IAccountsReportsService)] = cf => new ReportServices(cf),
            [typeof(IPresentationGstReportService)] = cf => new ReportServices(cf),
            [typeof(IPresentationGstSalesTaxReportsService)] = cf => new ReportServices(cf),
            [typeof(INZGSTReturnOptionsService)] = cf => new ReportServices(cf),
            [typeof(IPresentationPayrollService)] = cf => new ReportServices(cf),
            [typeof(IPreferencesContainerService)] = cf => new PreferencesContainerService(cf),
            [typeof(API.Services.TimeBilling.IActivityService)] = cf => new ActivityService(cf),
            [typeof(Services.API.TimeBilling.Services.ISAPIActivityService)] = cf => new ActivityService(cf),
            [typeof(IActivityDetailContainerService)] = cf => new ActivityDetailContainerService(cf),
            [typeof(API.Services.TimeBilling.IActivitySlipService)] = cf => new ActivitySlipService(cf),
            [typeof(Services.API.TimeBilling.Services.ISAPIActivitySlipService)] = cf => new ActivitySlipService(cf),
            [typeof(Services.API.PayrollAU.Services.ISAPITimesheetEntryService)] = cf => new TimesheetEntryService(cf),
            [typeof(Services.API.PayrollAU.Services.ISAPIEmployeePaymentTemplateService)] = cf => new EmployeePaymentTemplateService(cf),
            [typeof(ICheckPayrollLoadedContainerService)] = cf => new CheckPayrollLoadedContainerService(cf),
        };

        private ServerServiceFactoryManager()
        {
        }

        public static ServerServiceFactoryManager Instance { get; } = new ServerServiceFactoryManager();

        public T CreateService<T>(ICompanyFile companyFile)
        {
            if (!Factories.TryGetValue(typeof(T), out var factory))
                throw new NotSupportedException($"The company file stand-in has no service {typeof(T).FullName}.");
            return (T)factory(CompanyFile.Of(companyFile));
        }
    }
}
