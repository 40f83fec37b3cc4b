/*
 * Maps an API invoice request onto a sale-event aggregate and saves it, while derived classes
 * supply the layout and the line-specific rules. On insert, a request that names an order is
 * handed to the base insert with a factory that converts that order, and any other request gets a
 * fresh aggregate that is saved through the sale container service and then reloaded by its new
 * UID. MapApiEntityToHuxleyAggregate first replaces the shared Data lookups, then validates, then
 * copies header fields, terms, online-payment defaults, currency and payment schedules, and
 * finally rebuilds the lines and recalculates tax line by line. Header validation errors are
 * collected and thrown together as one ValidationException before any field is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using InvoiceLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceLayoutType;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.API.Events;
using ScheduleStatus = VALNEVIK.AccountRight.API.Version2.Contracts.ScheduleStatus;
using InvoicePaymentSchedule = VALNEVIK.Huxley.BusinessLayer.Entities.InvoicePaymentSchedule;
using ShippingMethod = VALNEVIK.Huxley.BusinessLayer.Entities.ShippingMethod;
using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using CardType = VALNEVIK.Huxley.API.Entities.CardType;
  public abstract partial class InvoiceRepositoryCommandHelperBase<TInvoice, TInvoiceLine> : CommandHelperBase4<ISaleEvent, TInvoice, ISaleEventServiceLocalTax, ICommandContext> where TInvoice : InvoiceWithLines<TInvoiceLine> where TInvoiceLine : InvoiceLine, new()
  {
    /// <summary>
    /// Holds the request's related-record lookups as Lazy values, so each surrogate-key query runs
    /// only when first read and its result is then reused by both validation and mapping for the
    /// same request.
    /// </summary>
    public class DependantData
    {
      public Lazy<CardEntity> Customer { get; }
      public Lazy<int?> CategoryId { get; }
      public Lazy<int?> SalespersonId { get; }
      public Lazy<CurrencyDto> Currency { get; }

      public DependantData(ApiCompanyFile apiCompanyFile, ICommandContext commandContext, TInvoice apiEntity)
      {
        // Resolves the customer by UID and DisplayID; a request without a customer yields a null
        // CardEntity, which Validate reports as CustomerCantBeFound.
        Customer = new Lazy<CardEntity>(() => apiEntity.Customer.Maybe(c => commandContext.SurrogateKeyHelper.GetCustomer(apiCompanyFile, c.UID, c.DisplayID), (CardEntity) null));
        CategoryId = new Lazy<int?>(() => apiEntity.Category.Maybe(c => commandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, c.UID)));
        SalespersonId = new Lazy<int?>(() => apiEntity.Salesperson.Maybe(s => commandContext.SurrogateKeyHelper.GetCardId(apiCompanyFile, s.UID, s.DisplayID, CardType.Salesperson)));
        // A null currency here for a request that names a foreign currency makes IsForeignInvoice
        // compare a null code against the local code, and Validate reports
        // ForeignCurrencyNotFound.
        Currency = new Lazy<CurrencyDto>(() => apiEntity.ForeignCurrency.Maybe(s => commandContext.SurrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, s.UID)));
      }
    }

    /// <summary>
    /// Replaced at the start of every MapApiEntityToHuxleyAggregate call; Validate,
    /// IsForeignInvoice and the mapping steps all read the lookups built for the current request,
    /// so these methods are meant to run after that assignment.
    /// </summary>
    protected DependantData Data { get; set; }

    /// <summary>
    /// Each error code appears both as the enum and as its int, because Error.CreateError takes the
    /// number and the numeric string is passed alongside it.
    /// </summary>
    protected const ValidationErrorCodes RequiredValidationError = ValidationErrorCodes.FieldIsRequiredError;
    protected const int RequiredValidationErrorCode = (int)RequiredValidationError;

    protected const ValidationErrorCodes InvalidPropertyValueValidationError = ValidationErrorCodes.InvalidPropertyValueError;
    protected const int InvalidPropertyValueValidationErrorCode = (int) InvalidPropertyValueValidationError;

    protected const ValidationErrorCodes InvoiceUpdateLocalFieldValidationError = ValidationErrorCodes.InvoiceValidationFailedCantUpdateLocalField;
    protected const int InvoiceUpdateLocalFieldValidationErrorCode = (int)InvoiceUpdateLocalFieldValidationError;

    protected const ValidationErrorCodes InvoiceUpdateForeignFieldValidationError = ValidationErrorCodes.InvoiceValidationFailedCantUpdateForeignField;
    protected const int InvoiceUpdateForeignFieldValidationErrorCode = (int) InvoiceUpdateForeignFieldValidationError;

    /// <summary>
    /// The layout chosen by the derived class decides whether freight lines are built, whether
    /// online payments can be offered and which layout an order must have to be converted.
    /// </summary>
    protected abstract InvoiceLayoutType InvoiceType { get; }
    protected abstract IEnumerable<ValidationResult> ValidateForeignInvoiceUpdateLineDetails(IEnumerable<TInvoiceLine> lines);
    protected abstract IEnumerable<ValidationResult> ValidateLinesForForeignPostRequest(IEnumerable<TInvoiceLine> invoiceLines);
    protected abstract IEnumerable<ValidationResult> ValidateLocalInvoiceUpdateLineDetails(IEnumerable<TInvoiceLine> lines);

    protected InvoiceRepositoryCommandHelperBase(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
    {
    }

    /// <summary>
    /// The cast throws InvalidCastException if the aggregate does not also implement
    /// ISAPISaleEvent.
    /// </summary>
    protected override Guid? GetUidFromAggregate(ISaleEvent huxleyAggregate)
    {
      return ((ISAPISaleEvent) huxleyAggregate).UID;
    }

    protected override TInvoice InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TInvoice apiEntity, OperationContext context, Func<IApiCompanyFile, string, TInvoice> getEntityFromSurrogateKeyFunc,
      Func<ISaleEventServiceLocalTax, ISaleEvent> newItemFactory = null, params object[] args)
    {
      // With an order, GetNewItemFactory goes on to ConvertOrderInNewInvoice, so the new aggregate
      // starts from the order's container with its lines cleared.
      if (apiEntity.Order != null)
      {
        return base.InsertInternal(apiCompanyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc,
          (serv) => GetNewItemFactory(apiCompanyFile, serv, apiEntity));
      }

      // Order is null on this path, so GetNewItemFactory simply returns service.GetNewItem() and
      // the aggregate is saved through ProcessContainer instead of the base insert.
      var existingAggregate = GetNewItemFactory(apiCompanyFile, apiCompanyFile.CreateService<ISaleEventServiceLocalTax>(), apiEntity);

      return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, existingAggregate);
    }

    /// <summary>
    /// Same split as the overload above, but returns only the new invoice's UID instead of
    /// reloading the saved invoice.
    /// </summary>
    override protected Guid InsertInternal(ApiCompanyFile apiCompanyFile, TInvoice apiEntity, OperationContext context, Func<ISaleEventServiceLocalTax, ISaleEvent> newItemFactory = null, params object[] args)
    {
      if (apiEntity.Order != null)
      {
        return base.InsertInternal(apiCompanyFile, apiEntity, context,
          (serv) => GetNewItemFactory(apiCompanyFile, serv, apiEntity));
      }

      var existingAggregate = GetNewItemFactory(apiCompanyFile, apiCompanyFile.CreateService<ISaleEventServiceLocalTax>(), apiEntity);

      return ProcessContainer(apiCompanyFile, apiEntity, context, existingAggregate);
    }

    private TInvoice ProcessContainer(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TInvoice apiEntity, OperationContext context, Func<IApiCompanyFile, string, TInvoice> getEntityFromSurrogateKeyFunc, ISaleEvent existingAggregate)
    {
      // Saves first, then reloads the invoice through the caller's lookup, keyed by the new UID's
      // string form, so the returned entity shows what was actually stored.
      var surrogateKey = ProcessContainer(apiCompanyFile, apiEntity, context, existingAggregate);

      return ProfileOperation<TInvoice>(() =>
      {
        return getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString());
      }, $"{nameof(InsertInternal)}=>{nameof(getEntityFromSurrogateKeyFunc)}");
    }

    private Guid ProcessContainer(ApiCompanyFile apiCompanyFile, TInvoice apiEntity, OperationContext context, ISaleEvent existingAggregate)
    {
      // The mapping runs inside the container's initializer, so validation exceptions from
      // MapApiEntityToHuxleyAggregate surface before the container service is created.
      var container = new SaleEventContainer
      {
        SaleEvent = ProfileOperation(()=>MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate, null),
        $"{nameof(ProcessContainer)}=>{nameof(MapApiEntityToHuxleyAggregate)}")
      };

      var containerService = apiCompanyFile.CreateService<ISaleContainerService>();

      // Defaults for the out values; if the container service does not set a record id, it stays
      // 0.
      var saveSaleId = 0;
      var saveSaleUid = Guid.Empty;

      ProfileOperation(()=>containerService.ProcessContainer(container, out saveSaleId, out saveSaleUid, out _, out _), 
        $"{nameof(ProcessContainer)}=>{nameof(ProcessContainer)}");     
            
      // A record id of 0 means no sale was stored, and the insert fails instead of looking up a
      // UID for a record that does not exist.
      if (saveSaleId == 0)
      {
        throw new InvalidOperationException();
      }

      // The saved record id is turned back into the API's UID through the surrogate-key helper.
      return CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, saveSaleId);
    }

    /// <summary>
    /// Despite its name this method returns nothing; it writes the online payment method, surcharge
    /// and BPay flags onto the aggregate.
    /// </summary>
    private void GetOnlinePaymentSettings(ApiCompanyFile apiCompanyFile, TInvoice apiEntity, ISaleEvent huxleyAggregate)
    {
      // A new invoice gets defaults derived from the company file's online-payment settings, while
      // an existing invoice keeps its stored values unless the request overrides them.
      if (huxleyAggregate.IsNew)
      {
        IOnlinePaymentSettingsContainer onlinePaymentSettings;
        // Only online company files read stored settings; other files use a NotRegistered
        // container, which makes the surcharge and BPay defaults false and leaves card payments
        // accepted unless the layout or currency rules say otherwise.
        if (apiCompanyFile.CompanyFile.IsOnlineFile)
        {
          onlinePaymentSettings = apiCompanyFile.CreateService<IOnlinePaymentSettingsContainerService>().GetOnlinePaymentSettingsContainer();
        }
        else
        {
          // If not the defaults are applied - Apply and have a break
          onlinePaymentSettings = new OnlinePaymentSettingsContainer
          {
            OnlinePaymentsRegistrationStatus = OnlinePaymentsRegistrationStatus.NotRegistered, // The default for the enum anyway, this is to make it more readable
            OipBpayMerchantDefault = false // The default for bool anyway, this is to make it more readable
          };
        }

        huxleyAggregate.OnlinePaymentMethod = GetDefaultOnlinePaymentMethod(apiCompanyFile, apiEntity, onlinePaymentSettings);
        huxleyAggregate.CanApplySurcharge = GetSurchargeDefaultSetting(apiEntity, onlinePaymentSettings);
        huxleyAggregate.CanApplyBPay = GetBPayDefaultSetting(apiEntity, onlinePaymentSettings);
      }
      else
      {
        // The request value wins; without one, email-layout and foreign invoices are forced to
        // DoNotAcceptOnlinePayments and every other invoice keeps the aggregate's current method.
        huxleyAggregate.OnlinePaymentMethod = (int?)apiEntity.OnlinePaymentMethod ??
                                              (InvoiceType == InvoiceLayoutType.EmailInvoice || IsForeignInvoice(apiCompanyFile, apiEntity)
                                                ? (int?)OnlineOption.DoNotAcceptOnlinePayments
                                                : huxleyAggregate
                                                .OnlinePaymentMethod);

        // A null request flag keeps the stored surcharge and BPay values on an existing invoice.
        huxleyAggregate.CanApplySurcharge = apiEntity.CanApplySurcharge ?? huxleyAggregate.CanApplySurcharge;
        huxleyAggregate.CanApplyBPay = apiEntity.CanApplyBPay ?? huxleyAggregate.CanApplyBPay;
      }
    }

    private ISaleEvent GetNewItemFactory(ApiCompanyFile apiCompanyFile, ISaleEventServiceLocalTax service, TInvoice invoice)
    {
      // Returns a blank aggregate when the invoice has no order; otherwise the aggregate is built
      // from the referenced order.
      if(invoice.Maybe(t => t.Order == null))//no order
      {
        return service.GetNewItem();
      }

      return ConvertOrderInNewInvoice(apiCompanyFile, service, invoice);
    }

    private ISaleEvent ConvertOrderInNewInvoice(ApiCompanyFile apiCompanyFile, ISaleEventServiceLocalTax service, TInvoice invoice)
    {
      // A single order UID is looked up, so at most one entry is expected; no match is reported at
      // the Order.UID path.
      var saleOrders = CommandContext.SurrogateKeyHelper.GetSaleOrderDtos(apiCompanyFile, new[] { invoice.Order.UID });

      if (!saleOrders.Any())
      {
        throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.RelatedSurrogateKeyNotfound, JSonPath.PathFor<TInvoice, Guid>(r => r.Order.UID)) });
      }

      var saleOrder = saleOrders.Single().Value;

      // Both checks are run and their results combined, so a layout mismatch and a customer
      // mismatch can be reported together.
      var twoValidations = InvoiceValidator.ValidateOrderAndInvoiceLayoutMatches<TInvoice, TInvoiceLine>(saleOrder, this.InvoiceType).Concat(InvoiceValidator.ValidateOrderAndInvoiceCustomerMatches<TInvoice, TInvoiceLine>(invoice, saleOrder));

      var validationResults = twoValidations.ToArray();

      if (validationResults.Any())
      {
        throw new ValidationException(validationResults);
      }

      var salesOrder = apiCompanyFile.CreateService<ISaleOrderService>().GetItemById(saleOrder.RecordId);

      // An order already in PairedOrderCompleted status cannot be converted again and is rejected
      // at Order.UID.
      if (salesOrder.Status == SaleOrderStatus.PairedOrderCompleted)
      {
        throw new ValidationException(new[]
        {
          new ValidationResult(ValidationErrorCodes.InvalidInvoiceOrderStatus, JSonPath.PathFor<TInvoice, Guid>(r => r.Order.UID), Severity.Error, "Order should be in open status to convert to an invoice")
        });
      }

      var containerService = apiCompanyFile.CreateService<ISaleContainerService>();

      var saleOrderResetParameters = new SaleEventResetParameters
      {
        SaleOrder = salesOrder,
        LoadingAction = SaleEventContainerLoadingAction.InvoiceFromSaleOrder
      };

      // Loads a new container in the InvoiceFromSaleOrder mode, so the new sale event starts from
      // the order's details.
      var container = containerService.GetCompositeObjectNewSaleEventContainer(null, saleOrderResetParameters);
      // Lines that came from the order are dropped because MapLines rebuilds every line from the
      // request; none of them would have a matching RowID on this new aggregate anyway.
      container.ObjectContainer.SaleEvent.Lines.Clear();

      return container.ObjectContainer.SaleEvent;
    }

    public override ISaleEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TInvoice apiEntity, ISaleEvent saleEvent, params object[] args)
    {
      // Fresh lookups for this request, built before Validate runs because validation reads them.
      Data = new DependantData(apiCompanyFile, CommandContext, apiEntity);

      var huxleyAggregate = saleEvent;

      // Validation runs before any field is written, so a rejected request leaves the aggregate
      // untouched.
      var validationResults = Validate(apiCompanyFile, apiEntity, (ISAPISaleEvent) huxleyAggregate);

      if (validationResults.Any())
      {
        throw new ValidationException(validationResults);
      }

      // Carries the request's RowVersion onto the aggregate's ChangeCtr as bytes.
      huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
      // The invoice number is trimmed first; a missing number stays null, and a blank one is
      // passed through NullIfWhiteSpace.
      huxleyAggregate.EventId = apiEntity.Number.Maybe(a => a.Trim().NullIfWhiteSpace());
      huxleyAggregate.DateOccurred = apiEntity.Date;
      huxleyAggregate.ReferenceForCard = apiEntity.CustomerPurchaseOrderNumber;
      // Validate already rejected a missing customer, so the customer read here is expected to be
      // present.
      var customer = Data.Customer.Value;
      // ReSharper disable once PossibleInvalidOperationException
      huxleyAggregate.CardId = ((CardEntity) customer).RecordId;

      // Explicit terms in the request override everything; otherwise the customer's default terms
      // are copied, and if the customer has none the aggregate's existing terms are left as they
      // are.
      if (apiEntity.Terms != null)
      {
        // The API's PaymentIsDue value is cast straight to the internal TermsPaymentType, so the
        // two enums are assumed to share numeric values.
        huxleyAggregate.CreditTerms.PaymentType = (TermsPaymentType)apiEntity.Terms.PaymentIsDue;
        huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = apiEntity.Terms.DiscountDate;
        huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = apiEntity.Terms.BalanceDueDate;
        huxleyAggregate.CreditTerms.DiscountForEarlyPayment = apiEntity.Terms.DiscountForEarlyPayment;
        huxleyAggregate.CreditTerms.ChargeForLatePayment = apiEntity.Terms.MonthlyChargeForLatePayment;
      }
      else
      {
        TermEntity customerTerms = CommandContext.DefaultTermsHelper.GetCustomerTerms(apiCompanyFile, ((CardEntity) customer).RecordId);
        if (customerTerms != null)
        {
          huxleyAggregate.CreditTerms.PaymentType = (TermsPaymentType) ((int) customerTerms.PaymentType);
          huxleyAggregate.CreditTerms.NumberOfDaysForDiscount = customerTerms.NumberOfDaysForDiscount;
          huxleyAggregate.CreditTerms.NumberOfDaysForBalanceDue = customerTerms.NumberOfDaysForBalanceDue;
          huxleyAggregate.CreditTerms.DiscountForEarlyPayment = customerTerms.DiscountForEarlyPayment;
          huxleyAggregate.CreditTerms.ChargeForLatePayment = customerTerms.ChargeForLatePayment;
        }
      }

      // Runs after the customer and terms are set; it depends on IsForeignInvoice, which reads the
      // Data built above.
      GetOnlinePaymentSettings(apiCompanyFile, apiEntity, huxleyAggregate);

      huxleyAggregate.SalesPersonId = Data.SalespersonId.Value;
      huxleyAggregate.CategoryId = Data.CategoryId.Value;
      CommandContext.SurrogateKeyHelper.GetCommentId(apiCompanyFile, apiEntity.Comment, true);
      huxleyAggregate.Comment = apiEntity.Comment;
      // The shipping method is resolved by name through the surrogate-key helper and stored as an
      // id.
      huxleyAggregate.ShippingMethodId = CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
      huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
      // ReSharper disable once PossibleInvalidOperationException
      huxleyAggregate.Memo = string.IsNullOrEmpty(apiEntity.JournalMemo) ? $"Sale; {Data.Customer.Value.GetCardFullname()}" : apiEntity.JournalMemo;
      huxleyAggregate.ReferralSourceId = CommandContext.SurrogateKeyHelper.GetReferralSourceId(apiCompanyFile, apiEntity.ReferralSource, true);
      // With no delivery status in the request the invoice defaults to creating no invoice
      // documents.
      huxleyAggregate.DocumentActionIntended = apiEntity.InvoiceDeliveryStatus ?? DocumentAction.DontCreateInvoiceDocuments;

      huxleyAggregate.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(apiEntity.IsTaxInclusive);

      // The layout is stored as a property object holding the layout enum's hash code.
      huxleyAggregate.Properties[EventPropertyKeys.Layout] = new PropertyObject(InvoiceType.GetHashCode());
      // Every invoice is posted against the company file's trade debtor account.
      huxleyAggregate.AccountId = CommandContext.DefaultAccountHelper.GetTradeDebtorAccountId(apiCompanyFile);

      // Assign the currency id to the business event
      if (IsForeignInvoice(apiCompanyFile, apiEntity))
      {
        // The currency is looked up again directly rather than through Data.
        var revisedForeignCurrency = CommandContext.SurrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, apiEntity.ForeignCurrency.UID);
        huxleyAggregate.ForeignCurrencyCode = revisedForeignCurrency.Code;
        huxleyAggregate.ForeignCurrencyId = revisedForeignCurrency.RecordId;
        // The exchange rate comes from the request; if it is missing, a new invoice takes the
        // currency's global rate and an existing invoice is set to null, although update
        // validation has already required a rate for foreign updates.
        huxleyAggregate.CurrencyExchangeRate =
          apiEntity.CurrencyExchangeRate ?? (huxleyAggregate.IsNew ? Data.Currency.Value?.GlobalExchangeRate : null);
      }
      else
      {
        // A local invoice has all currency fields cleared, which also turns a previously foreign
        // invoice into a local one.
        huxleyAggregate.ForeignCurrencyCode = null;
        huxleyAggregate.ForeignCurrencyId = null;
        huxleyAggregate.CurrencyExchangeRate = null;
      }

      // Payment schedules are replaced as a whole: the stored ones are removed and only those in
      // the request are added back, so a request with no schedules leaves none.
      huxleyAggregate.PaymentSchedules.Clear();

      if (apiEntity.PaymentSchedules != null)
      {
        foreach (var schedule in apiEntity.PaymentSchedules)
        {
          huxleyAggregate.PaymentSchedules.Add(new InvoicePaymentSchedule
          {
            InstallmentNumber = schedule.InstallmentNumber,
            Description = schedule.Description,
            Type = schedule.PaymentType,
            ReceivableAmount = schedule.ReceivableAmount,
            ReceivedAmount = schedule.ReceivedAmount,
            DueDate = schedule.DueDate,
            ScheduleStatus = (ScheduleStatus?) schedule.Status
          });
        }
      }

      // Lines are mapped last, after currency and exchange rate are set, because freight and tax
      // calculations read IsForeignSale and CurrencyExchangeRate.
      MapLines(apiCompanyFile, huxleyAggregate, apiEntity);

      return huxleyAggregate;
    }

    /// <summary>
    /// Because ?? binds looser than &amp;&amp;, the request flag wins when present; otherwise BPay
    /// is on only for a cloud-registered file whose BPay merchant default is set.
    /// </summary>
    private bool GetBPayDefaultSetting(TInvoice apiEntity, IOnlinePaymentSettingsContainer onlinePaymentSettings)
    {
      return apiEntity.CanApplyBPay ??
             onlinePaymentSettings.OnlinePaymentsRegistrationStatus == OnlinePaymentsRegistrationStatus.AccountRightCloudRegistered
             && onlinePaymentSettings.OipBpayMerchantDefault;
    }

    /// <summary>
    /// Without a request flag, surcharge is on only when the file is cloud registered and the
    /// surcharge toggle is Active.
    /// </summary>
    private bool GetSurchargeDefaultSetting(TInvoice apiEntity, IOnlinePaymentSettingsContainer onlinePaymentSettings)
    {
      return apiEntity.CanApplySurcharge ?? (
               onlinePaymentSettings.OnlinePaymentsRegistrationStatus ==
               OnlinePaymentsRegistrationStatus.AccountRightCloudRegistered
               && onlinePaymentSettings.OipSurchargeToggle == CustomerPaymentSurchargingRegistrationStatus.Active
             );
    }

    /// <summary>
    /// Returns the method for a new invoice: email and foreign invoices never accept online
    /// payments, even if the request asks for them; otherwise the request value is used, then the
    /// registration settings.
    /// </summary>
    private int GetDefaultOnlinePaymentMethod(ApiCompanyFile apiCompanyFile, TInvoice apiEntity, IOnlinePaymentSettingsContainer onlinePaymentSettings)
    {
      if (InvoiceType == InvoiceLayoutType.EmailInvoice || IsForeignInvoice(apiCompanyFile, apiEntity))
      {
        return (int) OnlineOption.DoNotAcceptOnlinePayments;
      }

      if (apiEntity.OnlinePaymentMethod != null)
      {
        return (int) apiEntity.OnlinePaymentMethod;
      }

      if (onlinePaymentSettings.OnlinePaymentsRegistrationStatus ==
          OnlinePaymentsRegistrationStatus.AccountRightCloudRegistered)
      {
        // For a cloud-registered file a null or true merchant default gives
        // AcceptOnlineCardPayments; only an explicit false turns it off.
        return onlinePaymentSettings.OipMerchantDefault != false
          ? (int) OnlineOption.AcceptOnlineCardPayments
          : (int) OnlineOption.DoNotAcceptOnlinePayments;
      }

      // A file that is not cloud registered, including every non-online file, defaults to
      // accepting card payments.
      return (int) OnlineOption.AcceptOnlineCardPayments;
    }

    /// <summary>
    /// Collects header and line problems into one array so they are reported together; it returns
    /// early only when a foreign invoice is sent to a file without multi-currency.
    /// </summary>
    private ValidationResult[] Validate(ApiCompanyFile apiCompanyFile, TInvoice apiEntity, ISAPISaleEvent huxleyAggregate)
    {
      var validationResults = new List<ValidationResult>();

      if (!huxleyAggregate.IsNew)
      {
        var sourceSaleOrderId = huxleyAggregate.SourceSaleOrderId;

        // On an existing invoice the order link cannot change: with a source order of 42, a
        // request naming an order with record id 42 passes, while omitting Order or naming any
        // other order fails; an invoice with no source order fails if the request names one.
        if (sourceSaleOrderId != null || apiEntity.Order != null)
        {
          SaleOrderDto orderDto = apiEntity.Order.Maybe(t =>
            CommandContext.SurrogateKeyHelper.GetSaleOrderDtos(apiCompanyFile, new[] {t.UID}).Values.SingleOrDefault());

          if (orderDto == null || orderDto.RecordId != sourceSaleOrderId)
          {
            string path;

            // The error points at Order.UID when the request sent an order and at Order itself
            // when the request left it out.
            if (apiEntity.Order != null)
            {
              path = JSonPath.PathFor<TInvoice, Guid>(pe => pe.Order.UID);
            }
            else
            {
              path = JSonPath.PathFor<TInvoice, SaleOrderLink>(pe => pe.Order);
            }

            validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleOrderIsReadOnlyError, path,
              Severity.Error, "Cannot update order on existing invoice"));
          }
        }
      }

      // Duplicate RowIDs are rejected because PrepareForMapLines pairs each request line with the
      // first stored line that has the same id.
      validationResults.AddRange(HuxleyMappingValidator.ValidateNonDuplicateRowIds(apiEntity.Lines, JSonPath.PathFor<TInvoice, IEnumerable<TInvoiceLine>>(r => r.Lines)));
      validationResults.AddRange(apiEntity.Lines.Maybe(t => ValidateInvoiceLines(apiCompanyFile, apiEntity.Lines), Enumerable.Empty<ValidationResult>()));
      // Runs the overridable per-line location check for every line with its index; the base
      // version reports nothing.
      validationResults.AddRange(apiEntity.Lines.Maybe(t => t.SelectMany((line, index) => ValidateLineLocation(line, index, huxleyAggregate.IsNew)), Enumerable.Empty<ValidationResult>()));

      if (Data.Customer.Value == null)
      {
        validationResults.Add(new ValidationResult(ValidationErrorCodes.CustomerCantBeFound, JSonPath.PathFor<TInvoice, Guid>(i => i.Customer.UID), Severity.Error, $"The Customer with UID of '{apiEntity.Customer.UID}' cannot be found."));
      }

      if (apiEntity.Salesperson != null && !Data.SalespersonId.Value.HasValue)
      {
        validationResults.Add(new ValidationResult(ValidationErrorCodes.RelatedSurrogateKeyNotfound, JSonPath.PathFor<TInvoice, Guid>(i => i.Salesperson.UID)));
      }

      // Only an existing aggregate with a card set is checked, so a new invoice can name any
      // customer that exists.
      if (Data.Customer.Value != null && huxleyAggregate.CardId.HasValue)
      {
        if (huxleyAggregate.CardId != Data.Customer.Value.RecordId)
        {
          validationResults.Add(new ValidationResult(ValidationErrorCodes.CustomerCantBeUpdated, JSonPath.PathFor<TInvoice, Guid>(i => i.Customer.UID), Severity.Error, "The Customer cannot be changed for an existing Invoice."));
        }
      }

      if (apiEntity.Category != null && !Data.CategoryId.Value.HasValue)
      {
        validationResults.Add(new ValidationResult(ValidationErrorCodes.CategoryDoesNotExistPevError, JSonPath.PathFor<TInvoice, Guid>(i => i.Category.UID), Severity.Error, $"The Category with UID of '{apiEntity.Category.UID}' cannot be found."));
      }

      var isForeign = IsForeignInvoice(apiCompanyFile, apiEntity);

      if (isForeign)
      {
        if (!apiCompanyFile.IsMultiCurrencyFile)
        {
          validationResults.Add(new ValidationResult(Error.CreateError(
            (int)ValidationErrorCodes.ForeignCurrencyNotSupportedError,
            null,
            ((ValidationErrorCodes.ForeignCurrencyNotSupportedError).ToMessage(JSonPath.PathFor<InvoiceItem, CurrencyLink>(i => i.ForeignCurrency))),
            "An invoice with a foreign currency is not supported by this company file", Severity.Error,
            ((int)ValidationErrorCodes.ForeignCurrencyNotSupportedError).ToString(),
            "400")));
          // Returns at once so that the currency lookup and the foreign post or update checks
          // below are skipped for a file that cannot hold foreign currencies.
          return validationResults.ToArray();
        }
        if (Data.Currency.Value == null) //cannot use revisedForeignCurrency here yet as validations could break
        {
          validationResults.Add(new ValidationResult(ValidationErrorCodes.ForeignCurrencyNotFound, JSonPath.PathFor<TInvoice, Guid>(
            i => i.ForeignCurrency.UID), Severity.Error,
            $"The Currency with UID of '{apiEntity.ForeignCurrency.UID}' cannot be found."));
        }
      }

      // New foreign invoices get the post checks, while every existing invoice gets the update
      // checks, which reload the stored sale.
      if (huxleyAggregate.IsNew)
      {
        if (isForeign)
        {
          validationResults.AddRange(ValidateForeignPostRequest(apiEntity));
        }
      }
      else
      {
        validationResults.AddRange(ValidateInvoiceUpdate(apiCompanyFile, apiEntity, huxleyAggregate.Id));
      }

      return validationResults.ToArray();
    }

    public virtual IEnumerable<ValidationResult> ValidateLineLocation(TInvoiceLine line, int index, bool IsNew)
    {
      return Enumerable.Empty<ValidationResult>();
    }

    /// <summary>
    /// Compares the request with the stored sale to block currency changes once payments exist,
    /// then adds the foreign or local update checks.
    /// </summary>
    private IEnumerable<ValidationResult> ValidateInvoiceUpdate(ApiCompanyFile apiCompanyFile, TInvoice apiEntity, int recordId)
    {
      var validationResults = new List<ValidationResult>();
      var service = apiCompanyFile.CreateService<ISaleEventServiceLocalTax>();

      var existingAggregate = ProfileOperation(() => service.GetItemById(recordId), $"{nameof(UpdateInternal)}=>{nameof(IBusinessObjectService<ISaleEvent>.GetItemById)}");

      if (existingAggregate == null)
      {
        // The stored sale must still exist in this company file; otherwise the request fails as
        // not found instead of as a validation error.
        throw new ResourceNotFoundException(ResourceNotFoundErrorCode.DoesNotExistInTargetCompanyFile);
      }

      bool hasPayments;

      // Payments are measured in the sale's own currency: the foreign paid-to-date for foreign
      // sales and the local paid-to-date otherwise.
      if (existingAggregate.IsForeignSale)
      {
        hasPayments = existingAggregate.PaidToDateForeign != 0;
      }
      else
      {
        hasPayments = existingAggregate.PaidToDate.Value != 0;
      }

      var isForeign = IsForeignInvoice(apiCompanyFile, apiEntity);

      // With payments recorded the currency type cannot change, and a foreign sale must keep the
      // same currency code and exactly the same exchange rate; unpaid invoices may change any of
      // these.
      if (hasPayments)
      {
        if (existingAggregate.IsForeignSale && isForeign)
        {
          if (existingAggregate.ForeignCurrencyCode != Data.Currency.Value.Code)
          {
            validationResults.Add(new ValidationResult(Error.CreateError(
              (int) ValidationErrorCodes.InvalidAttributeValue,
              null,
              (ValidationErrorCodes.InvalidAttributeValue.ToMessage(
                JSonPath.PathFor<InvoiceItem, CurrencyLink>(i => i.ForeignCurrency))),
              "Cannot change a currency for a foreign invoice with a payment", Severity.Error,
              InvalidPropertyValueValidationErrorCode.ToString(),
              "400")));
          }

          // The comparison is exact, so sending no rate or a rate like 0.7500001 against a stored
          // 0.75 counts as a change.
          if (existingAggregate.CurrencyExchangeRate != apiEntity.CurrencyExchangeRate)
          {
            validationResults.Add(new ValidationResult(Error.CreateError(
              (int) ValidationErrorCodes.InvalidAttributeValue,
              null,
              (ValidationErrorCodes.InvalidAttributeValue.ToMessage(
                JSonPath.PathFor<InvoiceItem, decimal?>(i => i.CurrencyExchangeRate))),
              "Cannot change a currency exchange rate for a foreign invoice with a payment", Severity.Error,
              InvalidPropertyValueValidationErrorCode.ToString(),
              "400")));
          }
        }
        else if (existingAggregate.IsForeignSale && !isForeign)
        {
          validationResults.Add(new ValidationResult(Error.CreateError(
            (int) ValidationErrorCodes.InvalidAttributeValue,
            null,
            (ValidationErrorCodes.InvalidAttributeValue.ToMessage(
              JSonPath.PathFor<InvoiceItem, CurrencyLink>(i => i.ForeignCurrency))),
            "Cannot convert a foreign invoice with a payment to local", Severity.Error,
            InvalidPropertyValueValidationErrorCode.ToString(),
            "400")));
        }
        else if (!existingAggregate.IsForeignSale && isForeign)
        {
          validationResults.Add(new ValidationResult(Error.CreateError(
            (int) ValidationErrorCodes.InvalidAttributeValue,
            null,
            (ValidationErrorCodes.InvalidAttributeValue.ToMessage(
              JSonPath.PathFor<InvoiceItem, CurrencyLink>(i => i.ForeignCurrency))),
            "Cannot convert a local invoice with a payment to foreign", Severity.Error,
            InvalidPropertyValueValidationErrorCode.ToString(),
            "400")));
        }
      }

      // The foreign or local update checks run even when payment errors were found above, and both
      // sets are returned together.
      var validation = isForeign ? ValidateForeignInvoiceUpdate(apiCompanyFile, apiEntity) : ValidateLocalInvoiceUpdate(apiEntity);

      return validationResults.Concat(validation);
    }

    private IEnumerable<ValidationResult> ValidateForeignInvoiceUpdate(ApiCompanyFile apiCompanyFile, TInvoice apiEntity)
    {
      // A non-empty result from the support check replaces all other foreign update checks.
      var supportValidation = ValidateForeignInvoiceSupport(apiEntity, apiCompanyFile)?.ToArray();
      if (supportValidation != null && supportValidation.Any())
      {
        return supportValidation;
      }

      var validationResults = new List<ValidationResult>();

      // Checks that the currency exists here as well as in Validate, reporting
      // RelatedSurrogateKeyNotfound at ForeignCurrency.UID.
      if (CommandContext.SurrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, apiEntity.ForeignCurrency.UID) == null)
      {
        validationResults.Add(new ValidationResult(ValidationErrorCodes.RelatedSurrogateKeyNotfound, JSonPath.PathFor<TInvoice, Guid>(i => i.ForeignCurrency.UID)));
      }

      validationResults.AddRange(ValidateForeignInvoiceUpdateTransactionDetails(apiEntity));
      validationResults.AddRange(ValidateForeignInvoiceUpdateLineDetails(apiEntity.Lines));

      return validationResults;
    }

    protected virtual IEnumerable<ValidationResult> ValidateForeignInvoiceSupport(TInvoice apiEntity, ApiCompanyFile apiCompanyFile)
    {
      return new List<ValidationResult>();
    }

    protected virtual IEnumerable<ValidationResult> ValidateForeignInvoiceUpdateTransactionDetails(TInvoice apiEntity)
    {
      return ValidateCurrencyExchangeRate(apiEntity, false);
    }

    /// <summary>
    /// A missing rate is accepted on a new invoice, since mapping then takes the currency's global
    /// rate, but is required on an update; a rate of 0 or below is always rejected.
    /// </summary>
    private static IEnumerable<ValidationResult> ValidateCurrencyExchangeRate(TInvoice apiEntity, bool isNew)
    {
      var validationResults = new List<ValidationResult>();

      if (apiEntity.CurrencyExchangeRate == null)
      {
        if (!isNew)
        {
          // Seems that a post can be defaulted
          validationResults.Add(new ValidationResult(Error.CreateError(RequiredValidationErrorCode, null,
            (RequiredValidationError
              .ToMessage(JSonPath.PathFor<InvoiceItem, decimal?>(i => i.CurrencyExchangeRate))),
            "CurrencyExchangeRate is a required field", Severity.Error, RequiredValidationErrorCode.ToString(), "400")));
        }
      }
      else if (apiEntity.CurrencyExchangeRate <= 0)
      {
        validationResults.Add(new ValidationResult(Error.CreateError(InvalidPropertyValueValidationErrorCode, null,
          (InvalidPropertyValueValidationError
            .ToMessage(JSonPath.PathFor<InvoiceItem, decimal?>(i => i.CurrencyExchangeRate))),
          "CurrencyExchangeRate is not a positive numeric value", Severity.Error,
          InvalidPropertyValueValidationErrorCode.ToString(), "400")));
      }

      return validationResults;
    }

    protected virtual IEnumerable<ValidationResult> ValidateForeignPostRequest(TInvoice apiEntity)
    {
      // Combines the exchange-rate check, run in new-invoice mode, with the derived class's
      // foreign line checks.
      return ValidateCurrencyExchangeRate(apiEntity, true).Concat(ValidateLinesForForeignPostRequest(apiEntity.Lines));
    }

    private IEnumerable<ValidationResult> ValidateLocalInvoiceUpdate(TInvoice apiEntity)
    {
      return ValidateLocalInvoiceUpdateTransactionDetails(apiEntity).Concat(ValidateLocalInvoiceUpdateLineDetails(apiEntity.Lines));
    }

    protected virtual IEnumerable<ValidationResult> ValidateLocalInvoiceUpdateTransactionDetails(TInvoice apiEntity)
    {
      return Enumerable.Empty<ValidationResult>();
    }

    /// <summary>
    /// Pairs request lines with aggregate lines, writes their fields onto the aggregate, then sets
    /// tax; the order matters because tax reads each line's position in the rebuilt line list.
    /// </summary>
    protected virtual void MapLines(ApiCompanyFile apiCompanyFile, ISaleEvent huxleyAggregate, InvoiceWithLines<TInvoiceLine> apiEntity)
    {
      var linesMap = PrepareForMapLines(apiCompanyFile, apiEntity, apiCompanyFile.CreateService<ISaleEventServiceLocalTax>(), huxleyAggregate);

      MapHuxleyLines(apiCompanyFile, linesMap, huxleyAggregate);

      CalculateTaxAmount(apiCompanyFile, huxleyAggregate, linesMap, apiEntity.IsTaxInclusive);

    }

    protected Tuple<TInvoiceLine, ISaleEventLineBase>[] PrepareForMapLines(ApiCompanyFile companyFile, InvoiceWithLines<TInvoiceLine> apiEntity, ISaleEventService huxleyAggregateService, ISaleEvent huxleyAggregate)
    {
      // A request without lines yields an empty list; each line reuses the stored line with the
      // same RowID, or a new line when none matches, as for every line of a new invoice.
      var result = apiEntity.Lines.Maybe(a => a, new TInvoiceLine[0]).Select(invoiceLine =>
      {
        var huxleyLine = huxleyAggregate.Lines.FirstOrDefault(l => l.Id == invoiceLine.RowID);

        return PrepareLine(invoiceLine, huxleyLine, huxleyAggregateService);

      }).ToList();

      // The freight line is saved before the line list is cleared so it can be reused instead of
      // being duplicated.
      var freightLine = huxleyAggregate.Lines.OfType<ISaleEventFreightLine>().SingleOrDefault();

      huxleyAggregate.Lines.Clear();

      // Only service, item and miscellaneous layouts get a freight line; any other layout loses
      // its freight line when the list is cleared.
      if (InvoiceType == InvoiceLayoutType.ServiceInvoice || InvoiceType == InvoiceLayoutType.ItemInvoice ||
          InvoiceType == InvoiceLayoutType.Miscellaneous)
      {
        if (freightLine == null)
        {
          freightLine = huxleyAggregateService.GetNewFreightLine();
        }

        // A freight line without an account gets the company's default sale freight account.
        if (!freightLine.AccountId.HasValue)
        {
          var freightAccount =
            CommandContext.DefaultAccountHelper.GetDefaultAccountId(companyFile,
              DefaultAccountSettingType.SaleFreightTaxAccounts);
          freightLine.AccountId = freightAccount;
        }

        // A synthetic request line carries the freight tax code and amount so freight goes through
        // the same mapping and tax steps as the other lines.
        TInvoiceLine subTotalInvoiceLine = new TInvoiceLine
        {
          TaxCode = apiEntity.FreightTaxCode
        };

        if (huxleyAggregate.IsForeignSale)
        {
          subTotalInvoiceLine.TotalForeign = apiEntity.FreightForeign.GetValueOrDefault();
          // Foreign freight is converted to local by dividing by the exchange rate and rounding
          // half away from zero: 100 foreign at a rate of 0.75 gives 133.333… and is stored as
          // 133.33.
          subTotalInvoiceLine.Total = decimal.Round(apiEntity.FreightForeign.GetValueOrDefault() / huxleyAggregate.CurrencyExchangeRate.Value, 2, MidpointRounding.AwayFromZero);
        }
        else
        {
          subTotalInvoiceLine.Total = apiEntity.Freight;
        }

        // The freight pair is added last, so the freight line sits after every request line in the
        // aggregate.
        result.Add(new Tuple<TInvoiceLine, ISaleEventLineBase>(subTotalInvoiceLine, freightLine));
      }

      return result.ToArray();

    }

    private Tuple<TInvoiceLine, ISaleEventLineBase> PrepareLine(TInvoiceLine apiLine, ISaleEventLineBase huxleyLine, ISaleEventService huxleyAggregateService)
    {
      var buildHuxleyLine = huxleyLine ?? BuildNewLine(apiLine, huxleyAggregateService);
      return new Tuple<TInvoiceLine, ISaleEventLineBase>(apiLine, buildHuxleyLine);
    }

    /// <summary>
    /// The base builds only header and subtotal lines; for any other line type it returns null.
    /// </summary>
    protected virtual ISaleEventLineBase BuildNewLine(TInvoiceLine apiLine, ISaleEventService huxleyAggregateService)
    {
      ISaleEventLineBase huxleyLine = null;

      switch (apiLine.Type)
      {
        case InvoiceLineType.Header:
          huxleyLine = huxleyAggregateService.GetNewHeaderLine();
          break;
        case InvoiceLineType.SubTotal:
          huxleyLine = huxleyAggregateService.GetNewSubTotalLine();
          break;
      }

      return huxleyLine;
    }

    private void MapHuxleyLines(ApiCompanyFile companyFile, Tuple<TInvoiceLine, ISaleEventLineBase>[] linesMap, ISaleEvent huxleyEntity)
    {
      // Every referenced job is looked up once for all lines, and missing keys are reported before
      // the aggregate's lines are touched.
      var surrogateKeys = GetSurrogateKeys(companyFile, linesMap);

      var validationResults = ValidateSurrogateKeysExistence(surrogateKeys, linesMap.Select(x => x.Item1)).ToArray();

      if (validationResults.Any())
      {
        throw new ValidationException(validationResults);
      }

      foreach (var pair in linesMap)
      {
        var apiLine = pair.Item1;
        var huxleyLine = pair.Item2;

        // Lines are added in the order of the map, so each line's index in the aggregate matches
        // its position in the map.
        huxleyEntity.Lines.Add(huxleyLine);
        huxleyLine.Description = apiLine.Description;

        // The freight line keeps its own ChangeCtr; the synthetic freight request line carries no
        // row version of its own.
        if (!(huxleyLine is ISaleEventFreightLine))
        {
          huxleyLine.ChangeCtr = apiLine.RowVersion.ToBytes();
        }

        // Only transaction lines that are financial lines receive job and amounts; header and
        // subtotal lines get just a description and row version.
        if (apiLine.Type == InvoiceLineType.Transaction)
        {
          if (huxleyLine is ISaleEventFinancialLine financialLine)
          {
            MapLine(apiLine, financialLine, surrogateKeys);
          }
        }
      }
    }

    protected virtual IEnumerable<ValidationResult> ValidateSurrogateKeysExistence(IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys, IEnumerable<TInvoiceLine> linesMap)
    {
      return Enumerable.Empty<ValidationResult>().Concat(linesMap.SelectMany((line, index) => ValidateLineSurrogateKeyExistence(line, index, surrogateKeys)));
    }

    protected virtual void MapLine(TInvoiceLine apiLine, ISaleEventFinancialLine huxleyLine, IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys)
    {
      if (apiLine.Job != null)
      {
        // The job id is read from the map built by GetSurrogateKeys, keyed by job UID.
        huxleyLine.JobId = surrogateKeys["Job"][apiLine.Job.UID].Id;
      }

      // Both the local and foreign totals are copied as given; the tax step may then adjust the
      // amounts.
      huxleyLine.Amount.Value = apiLine.Total;
      huxleyLine.AmountForeign = apiLine.TotalForeign;
    }

    private void CalculateTaxAmount(ApiCompanyFile companyFile, ISaleEvent huxleyAggregate, IEnumerable<Tuple<TInvoiceLine, ISaleEventLineBase>> linesMap, bool isTaxInclusive)
    {
      // One tax-code lookup and one tax service are shared across all lines of the invoice.
      var taxCodeLookup = new TaxCodeLookup(companyFile);
      var taxServiceLocal = companyFile.CreateService<ISaleEventServiceLocalTax>();

      foreach (var pair in linesMap)
      {
        // Header and subtotal lines are skipped because only financial lines carry tax.
        var huxleyLine = pair.Item2 as ISaleEventFinancialLine;
        if (huxleyLine != null)
        {
          CalculateTaxAmount(companyFile, pair, huxleyAggregate, huxleyLine, isTaxInclusive, taxCodeLookup, taxServiceLocal);
        }
      }
    }

    protected virtual void CalculateTaxAmount(ApiCompanyFile companyFile, Tuple<TInvoiceLine, ISaleEventLineBase> lineMap, 
      ISaleEvent huxleyAggregate, ISaleEventFinancialLine eventLine,
      bool isTaxInclusive, TaxCodeLookup taxCodeLookup,
      ISaleEventServiceLocalTax taxServiceLocal)
    {
      var apiLine = lineMap.Item1;

      // Tax is set by the line's position in the aggregate, which relies on MapHuxleyLines having
      // just added the lines in map order.
      var materialIndex = huxleyAggregate.Lines.IndexOf(eventLine);
      var taxCode = apiLine.TaxCode == null ? null : taxCodeLookup.GetTaxCode<InvoiceLine>(apiLine.TaxCode.UID, c => c.TaxCode.UID);

      if (isTaxInclusive)
      {
        // For tax-inclusive invoices the entered amount is passed in, using the foreign total on
        // foreign sales and the local total otherwise; the tax-exclusive overload receives no
        // amount.
        var amount = huxleyAggregate.IsForeignSale ? apiLine.TotalForeign.GetValueOrDefault() : apiLine.Total;
        taxServiceLocal.SetTaxLocally(huxleyAggregate, materialIndex, taxCode, amount, taxCodeLookup.TaxCodes);
      }
      else
      {
        taxServiceLocal.SetTaxLocally(huxleyAggregate, materialIndex, taxCode, taxCodeLookup.TaxCodes);
      }
    }

    protected virtual IDictionary<string, IDictionary<Guid, ILookup>> GetSurrogateKeys(ApiCompanyFile companyFile, Tuple<TInvoiceLine, ISaleEventLineBase>[] linesMap)
    {
      // Only lines that name a job contribute UIDs, so an invoice without jobs produces an empty
      // job map under the "Job" key.
      var jobKeysMap = CommandContext.SurrogateKeyHelper.GetJobsKeysMap(companyFile, linesMap.Where(t => t.Item1.Job != null).Select(t => t.Item1.Job.UID).ToArray());
      return new Dictionary<string, IDictionary<Guid, ILookup>> {{"Job", jobKeysMap}};
    }

    public override ValidationResult TranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result, TInvoice entity)
    {
      // A too-long shipping method description is reported as a string length error on the
      // invoice's ShippingMethod field instead of on the shipping method record.
      if (result.BusinessObject.Maybe(x => x.GetType()) == typeof(ShippingMethod) && (ValidationErrorCodes) result.Code == ValidationErrorCodes.NameFieldExceedsMaximumLength && result.PropertyName == nameof(ShippingMethod.Description))
      {
        return GeneralHuxleyValidationTranslator.CreateStringLengthExceededValidationResult(JSonPath.PathFor<InvoiceItem, string>(i => i.ShippingMethod), result.Parameters);
      }

      // This error is generated when a multi-currency company file is being saved with any instance of a currency other than the local (home) currency
      // For 2.7 it makes sense to translate this message to a validation with a sensible error message (and an HTTP 400 error)
      // For a previous version a HTTP 500 error is generated for this condition (as a later version will deal with it more appropriately)
      if ((int)result.Code == 4343)  // This triggers a more friendly WebApi error translation
      {
        return new ValidationResult(ValidationErrorCodes.FeatureNotSupportedError, string.Empty);
      }

      // Every other result is translated by the base class.
      return base.TranslateHuxleyValidation(result, entity);
    }

    protected bool IsForeignInvoice(ApiCompanyFile companyFile, TInvoice invoice)
    {
      if (invoice.ForeignCurrency != null)
      {
        // An invoice counts as foreign only when it names a currency whose code differs from the
        // file's local code; naming the local currency gives a local invoice. This reads Data, so
        // it must run after MapApiEntityToHuxleyAggregate has built it.
        return Data?.Currency?.Value?.Code != companyFile.LocalCurrencyCode;
      }

      return false;
    }
  }
}
