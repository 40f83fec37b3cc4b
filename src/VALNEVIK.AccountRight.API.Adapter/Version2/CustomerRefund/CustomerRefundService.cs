/*
 * Builds a customer refund for an invoice that was paid online. The refund holds a pay-refund
 * event against the invoice and reversals of the original cash receipts. When merchant fees are
 * present, it also holds reversals of the original cash payments and a new fee payment. Callers
 * chain AddRefundContext, which fills the shared RefundContext, loads the invoice, customer and
 * payments, and creates the validator. WithValidation comes next and throws on any validation
 * result, then BuildRefundContainer assembles the events. The steps share only the context and the
 * cached tax codes.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Converters = VALNEVIK.AccountRight.API.Adapter.Common.Converters;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.CustomerRefund
{
    public class CustomerRefundService
    {
        /// <summary>
        /// Holds the company's tax codes. It is filled on the first read of TaxCodes and reused
        /// afterwards.
        /// </summary>
        private IList<ITaxCode> _taxCodes;
        private ITaxCode _defaultGstTaxCode;
        /// <summary>
        /// Stays null until AddRefundContext runs, so WithValidation must be called after it.
        /// </summary>
        private CustomerRefundValidator _validator;
        /// <summary>
        /// A single context lives for the life of the service. The AddRefundContext callback writes
        /// into it, and every later step reads from it.
        /// </summary>
        private readonly RefundContext _context = new RefundContext();

        /// <summary>
        /// Adds a refund context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public CustomerRefundService AddRefundContext(Action<RefundContext> context)
        {
            // A null callback is skipped. SetupData still reads Request, CompanyFile and
            // CommandContext from the context, so the callback has to set them.
            if (context != null)
            {
                context(_context);
            }

            SetupData();

            // The validator is created only after SetupData, so it sees the loaded invoice,
            // customer and payments.
            _validator = new CustomerRefundValidator(_context);
            return this;
        }

        private IEnumerable<ITaxCode> TaxCodes
        {
            // The list is loaded once through the tax code service and kept for the lifetime of
            // this instance.
            get { return _taxCodes ?? (_taxCodes = ((IBusinessObjectService<ITaxCode>)_context.CompanyFile.CreateService<ITaxCodeService>()).GetAllItems().ToList()); }
        }

        private ITaxCode DefaultGstTaxCode
        {
            get { return _defaultGstTaxCode ?? (_defaultGstTaxCode = GetDefaultGstTaxCode()); }
        }

        private void SetupData()
        {
            // The refund source text becomes a nullable TransactionSourceOption. It is then copied
            // onto every event this service creates.
            _context.RefundSource = (TransactionSourceOption?)_context.Request.RefundSource.Maybe(source => Converters.StringToEnum<TransactionSourceOption>()(source));
            _context.UndepositedFundsAccountId = GetUndepositedLinkedAccountId();
            _context.MerchantExpenseAccountId = GetMerchantExpenseAccountId();
            // LoadInvoice must run first, because LocalCustomer and LoadPayments both do nothing
            // while Invoice is null.
            LoadInvoice();
            LocalCustomer();
            LoadPayments();
        }

        /// <summary>
        /// Returns the tax code whose Code is exactly "GST", or null if there is none. Subclasses
        /// may override it.
        /// </summary>
        protected virtual ITaxCode GetDefaultGstTaxCode()
        {
            return TaxCodes.FirstOrDefault(tc => tc.Code == "GST");
        }

        protected ITaxCode GetNtTaxCode()
        {
            return TaxCodes.FirstOrDefault(tc => tc.Code == "N-T");
        }

        private void LoadPayments()
        {
            // With no invoice, OnlinePayments, OriginalCashReceipts and OriginalCashPayments stay
            // null.
            if (_context.Invoice == null) return;

            // The invoice id is first mapped to the original sale ids through its credit sales.
            // Those sale ids are then mapped to the ids of online customer payments.
            var saleIds = _context.CommandContext.CustomerPaymentHelper.GetOriginalSaleIdsByCreditSales(_context.CompanyFile, new[] { _context.Invoice.Id }).Select(x => x.Value);
            var customerPaymentIds = _context.CommandContext.CustomerPaymentHelper.GetOnlinePaymentIdsBySales(_context.CompanyFile, saleIds.ToArray()).Select(x => x.Value);

            // With no online payment ids, the three payment collections in the context stay null.
            if (customerPaymentIds.Any())
            {
                var receivePaymentEventService = _context.CompanyFile.CreateService<ISAPIReceivePaymentEventService>();
                _context.OnlinePayments = receivePaymentEventService.GetMultipleItemsById(customerPaymentIds);

                // The helper returns two id sets linked to the online payments, one for cash
                // receipts and one for cash payments. Each set is then loaded through its own
                // event service.
                var (receiptIds, paymentIds) = _context.CommandContext.CustomerPaymentHelper.GetCashReceiptIdsAndCashPaymentIdsByPaymentIds(_context.CompanyFile, customerPaymentIds.ToArray());
                var cashReceiptService = _context.CompanyFile.CreateService<ISAPICashReceiptEventService>();
                _context.OriginalCashReceipts = cashReceiptService.GetMultipleItemsById(receiptIds);

                var cashPaymentService = _context.CompanyFile.CreateService<ISAPICashPaymentEventService>();
                _context.OriginalCashPayments = cashPaymentService.GetMultipleItemsById(paymentIds);
            }
        }

        private void LocalCustomer()
        {
            if ((object)_context.Invoice != null)
            {
                // Value throws if the invoice has no card id, so an invoice is assumed to carry a
                // customer card.
                int valueOrDefault = _context.Invoice.CardId.Value;
                _context.Customer = (ICard)((IBusinessObjectService<ICard>)_context.CompanyFile.CreateService<ICardService>()).GetItemById(valueOrDefault);
            }
        }

        private void LoadInvoice()
        {
            // The request's sale UID is translated to the internal business event id. If none is
            // found, Invoice stays null.
            int? businessEventId = _context.CommandContext.SurrogateKeyHelper.GetBusinessEventId(_context.CompanyFile, _context.Request.Sale.UID);
            if (businessEventId.HasValue)
            {
                var saleEventService = _context.CompanyFile.CreateService<ISAPISaleEventService>();
                // The as-cast leaves Invoice null when the loaded item is not a SaleEvent.
                _context.Invoice = ((IBusinessObjectService<ISaleEvent>)saleEventService).GetItemById(businessEventId.Value) as SaleEvent;
            }
        }

        /// <summary>
        /// Adds the validation to the context.
        /// </summary>
        /// <returns></returns>
        public CustomerRefundService WithValidation()
        {
            // Any validation result at all aborts the refund, with every result carried in the
            // exception.
            IList<ValidationResult> validationResults = _validator.GetValidationResults();
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }
            return this;
        }

        /// <summary>
        /// Builds the refund container.
        /// </summary>
        /// <returns></returns>
        public ICustomerRefundContainer BuildRefundContainer()
        {
            // Starts from a new, empty container from the container service. The pay-refund,
            // receipt reversals and payment events are then assigned to it.
            ICustomerRefundContainer container = ((IObjectContainerBusinessService<ICustomerRefundContainer>)_context.CompanyFile.CreateService<ICustomerRefundContainerService>()).GetCompositeObjectNewContainer(null).ObjectContainer;

            container.PayRefund = CreatePayRefundEvent();
            container.CashReceipts = AppendReversedCashReceipts();
            container.CashPayments = AppendCashPaymentEvents();

            return container;
        }
        private IEnumerable<ICashPaymentEvent> AppendCashPaymentEvents()
        {
            var reversedCashPayments = new List<ICashPaymentEvent>();
            // A null or zero fee amount returns an empty list. In that case neither the original
            // cash payments are reversed nor a fee payment is added.
            if (_context.Request.MerchantFeesAmount.GetValueOrDefault() == decimal.Zero)
            {
                return reversedCashPayments;
            }

            var cashPaymentService = _context.CompanyFile.CreateService<ISAPICashPaymentEventService>();
            // Each original cash payment is reversed and dated to the day only. Its memo points
            // back to the original event id.
            _context.OriginalCashPayments.ToList().ForEach(x =>
            {
                var cashPaymentEvent = cashPaymentService.GetReversal(x);
                cashPaymentEvent.DateOccurred = GetDateOccurred(cashPaymentEvent.DateOccurred);
                // Properties already on the reversal are kept, and only a missing flag is added.
                if (!cashPaymentEvent.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                {
                    cashPaymentEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new Huxley.API.Core.PropertyObject(true));
                }
                cashPaymentEvent.Memo = "Credit from " + x.EventId;

                cashPaymentEvent.CashPaymentEventSource = _context.RefundSource;
                reversedCashPayments.Add(cashPaymentEvent);
            });

            // The fee payment draws from the undeposited funds account. Its single line posts to
            // the merchant expense account.
            var newCashPayment = cashPaymentService.GetNewItem();
            newCashPayment.AccountId = _context.UndepositedFundsAccountId;
            newCashPayment.DateOccurred = GetDateOccurred(_context.Request.Date.Value);
            newCashPayment.CashPaymentEventSource = _context.RefundSource;
            newCashPayment.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new Huxley.API.Core.PropertyObject(true));
            var cashPaymentServiceLocal = _context.CompanyFile.CreateService<ICashPaymentServiceLocalTax>();
            ICashPaymentEventLine newCashPaymentLine = ((ICashPaymentService)cashPaymentService).GetNewLine();
            newCashPaymentLine.AccountId = _context.MerchantExpenseAccountId;
            newCashPaymentLine.Description = "Online Payment Merchant Fees";
            newCashPayment.Lines.Add(newCashPaymentLine);
            // The line index is Count() minus 1, which is the line just added (one line gives
            // index 0). Tax is set locally from the fee amount, the chosen tax code and all tax
            // codes keyed by id.
            cashPaymentServiceLocal.SetTaxLocally(
                newCashPayment,
                newCashPayment.Lines.Count() - 1,
                GetSpendMoneyTaxCode(),
                _context.Request.MerchantFeesAmount.Value,
                TaxCodes.ToDictionary((ITaxCode tc) => tc.Id, (ITaxCode tc) => tc));
            newCashPayment.Memo = "Online Payment Merchant Fees";
            reversedCashPayments.Add(newCashPayment);
            return reversedCashPayments;
        }

        private ITaxCode GetSpendMoneyTaxCode()
        {
            // If the BAS options are missing, the null-conditional operator yields null. Null
            // never equals NotReporting, so the GST code is then chosen.
            var option = _context.CompanyFile.CreateService<IBASLinkOptionsService>().GetBASLinkOptions()?.GSTReportingFreq;
            if (BASGSTReportinFreq.NotReporting.Equals(option)) return GetNtTaxCode();

            return GetDefaultGstTaxCode();
        }

        private IEnumerable<ICashReceiptEvent> AppendReversedCashReceipts()
        {
            var cashReceiptService = _context.CompanyFile.CreateService<ISAPICashReceiptEventService>();
            // Select runs lazily, so the reversals are built only when the container's
            // CashReceipts is enumerated. Each enumeration builds new reversal objects.
            return _context.OriginalCashReceipts.Select(x =>
            {
                var newCashReceipt = cashReceiptService.GetReversal(x);
                newCashReceipt.DateOccurred = GetDateOccurred(newCashReceipt.DateOccurred);

                // Existing properties on the reversal are left alone, and only absent keys are
                // added.
                if (!newCashReceipt.Properties.ContainsKey(EventPropertyKeys.CreatedByScreen))
                {
                    newCashReceipt.Properties.Add(EventPropertyKeys.CreatedByScreen, new Huxley.API.Core.PropertyObject(23));
                }
                if (!newCashReceipt.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                {
                    newCashReceipt.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new Huxley.API.Core.PropertyObject(true));
                }
                newCashReceipt.Memo = "Credit from " + x.EventId;

                newCashReceipt.CashReceiptEventSource = _context.RefundSource;
                return newCashReceipt;
            });
        }

        /// <summary>
        /// Both Invoice and Customer are dereferenced here, so they must have been loaded by
        /// SetupData.
        /// </summary>
        private IPayRefundEvent CreatePayRefundEvent()
        {
            var payRefundService = _context.CompanyFile.CreateService<ISAPIPayRefundEventService>();
            IPayRefundEvent newItem = payRefundService.GetNewItem();
            newItem.AccountId = _context.UndepositedFundsAccountId;
            newItem.CardId = _context.Invoice.CardId;
            newItem.EventId = GetPayRefundEventId();
            newItem.Address = GetAddress();
            newItem.Memo = GetMemo();
            newItem.TransactionUID = _context.Request.TransactionUID;
            // A missing request date becomes DateTime's default value before the time part is
            // dropped.
            newItem.DateOccurred = GetDateOccurred(_context.Request.Date.GetValueOrDefault());
            newItem.ChequeAlreadyPrinted = false;
            newItem.DocumentActionIntended = DocumentAction.Create;
            newItem.RefundSource = _context.RefundSource;
            IPayRefundForSaleEventLine obj = payRefundService.GetNewLine();
            // If no trade debtor account is found, GetValueOrDefault turns it into 0.
            obj.AccountId = (int?)GetTradeDebtorAccountId();
            obj.Description = _context.Customer.Name;
            obj.SaleEventId = _context.Invoice.Id;
            // A missing refunded amount is written as 0.
            obj.Amount.Value = _context.Request.RefundedAmount.GetValueOrDefault();
            newItem.Lines.Add(obj);
            return newItem;
        }

        private string GetPayRefundEventId()
        {
            // The refund number is trimmed and passed through NullIfWhiteSpace.
            return _context.Request.RefundNumber
                .Maybe(a => a.Trim().NullIfWhiteSpace());
        }

        private DateTime GetDateOccurred(DateTime dateTime)
        {
            // Only the kind and time are dropped, with no time-zone conversion. A UTC value at
            // 14:30 becomes midnight of that same calendar day, with Unspecified kind.
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified).Date;
        }

        private string GetAddress()
        {
            ICard customer = _context.Customer;
            // An individual uses the card name, and any other card uses the company name.
            string name = customer.IsIndividual ? customer.Name : customer.CompanyName;
            // Takes the first address that is not null and whose text is not empty, and places it
            // on a new line after the name.
            IAddress first = customer.Addresses.Values.FirstOrDefault((IAddress x) => x != null && !string.IsNullOrEmpty(x.ToString()));
            if (first != null)
            {
                return name + Environment.NewLine + first;
            }
            return name;
        }
        private string GetMemo()
        {
            // Any non-null request memo is used as given, even an empty one.
            if (_context.Request.Memo != null)
            {
                return _context.Request.Memo;
            }
            string text = "Credit from " + _context.Invoice.EventId;
            ICard customer = _context.Customer;
            if (customer == null)
            {
                return text;
            }
            // Gives "<name>: Credit from <invoice event id>", using the same individual-or-company
            // name rule as GetAddress.
            return (customer.IsIndividual ? customer.Name : customer.CompanyName) + ": " + text;
        }
        private int GetTradeDebtorAccountId()
        {
            return _context.CommandContext.DefaultAccountHelper.GetTradeDebtorAccountId(_context.CompanyFile).GetValueOrDefault();
        }

        private int? GetUndepositedLinkedAccountId()
        {
            return _context.CommandContext.DefaultAccountHelper.GetDefaultAccountId(_context.CompanyFile, DefaultAccountSettingType.UndepositedFundsDefaultAccountId);
        }

        private int? GetMerchantExpenseAccountId()
        {
            return _context.CommandContext.DefaultAccountHelper.GetDefaultAccountId(_context.CompanyFile, DefaultAccountSettingType.MerchantExpenseDefaultAccountId);
        }
    }
}
