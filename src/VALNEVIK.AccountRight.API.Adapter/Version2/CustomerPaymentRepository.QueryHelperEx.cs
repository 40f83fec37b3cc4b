/*
 * Builds customer payments for OData reads. The static constructor records in PropertyMapCache
 * which database field each CustomerPayment property path maps to. Paths through Customer or
 * Account also add an aliased inner join. GetEntities applies one filter predicate to three
 * queries: the payments, their lines, and a map from invoice id to line type. It also loads the
 * account and currency link tables into instance properties. Each payment is then projected
 * through BuildCustomerPayment, which looks up those link tables and the line and line-type maps.
 * BuildCustomerPaymentLine picks an invoice, purged-invoice or order mapping for each line.
 */
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using HuxleyEnums = VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The Customer Payment additional <see cref="QueryHelperEx{T}"/> part responsible for Optimization for OData requests.
    /// GIVEN a specific usage/request we can build a more restricted set of fields etc.
    /// </summary>
    public partial class CustomerPaymentRepositoryQueryHelperEx : Common.QueryHelperEx<CustomerPayment>
    {
        /// <summary>
        /// Customer.UID and Customer.DisplayID both use AliasCard, so a filter that touches both
        /// fields refers to one join name.
        /// </summary>
        private const string AliasCard = "alias_card";
        private const string AliasAccount = "alias_account";

        /// <summary>
        /// Runs once per type and fills the shared cache before any instance queries it. Each entry
        /// pairs a field with an optional join to add when that path is used.
        /// </summary>
        static CustomerPaymentRepositoryQueryHelperEx()
        {
            // UID, ReceiptNumber, Date and the amounts are columns of the business event itself,
            // so their entries need no join.
            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.UID)]
                                = new PropertyMapEntry(BusinessEventFields.Uid);

            // Account.UID is read from the joined account row, matched on
            // BusinessEventFields.AccountId.
            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.Account.UID)]
                = new PropertyMapEntry(AccountFields.Uid.SetObjectAlias(AliasAccount), (f, q) => q.InnerJoin(f.Account.As(AliasAccount))
                    .On(BusinessEventFields.AccountId == AccountFields.RecordId.SetObjectAlias(AliasAccount)));

            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.Customer.UID)]
                = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCard), (f, q) => q.InnerJoin(f.Card.As(AliasCard))
                    .On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCard)));

            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.Customer.DisplayID)]
                = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCard), (f, q) => q.InnerJoin(f.Card.As(AliasCard))
                    .On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCard)));

            // ReceiptNumber is stored in the business event's Description column.
            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.ReceiptNumber)]
                = new PropertyMapEntry(BusinessEventFields.Description);

            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.Date)]
                = new PropertyMapEntry(BusinessEventFields.DateOccurred);

            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.AmountReceived)]
                = new PropertyMapEntry(BusinessEventFields.CachedAmount);

            PropertyMapCache[GetFullODataPropertyPathName((CustomerPayment c) => c.AmountReceivedForeign)]
               = new PropertyMapEntry(BusinessEventFields.CachedAmountForeign);
        }

        /// <summary>
        /// Keyed by account record id and filled in GetEntities. BuildCustomerPayment's indexer
        /// lookups need every payment's AccountId and ForeignCurrencyId to be present, or they
        /// throw KeyNotFoundException.
        /// </summary>
        private Dictionary<int, AccountLink> AccountLinks { get; set; }
        private Dictionary<int, CurrencyLink> CurrencyLinks { get; set; }

        public CustomerPaymentRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        /// <summary>
        /// A request for one entity filters on the business event Uid.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BusinessEventFields.Uid == id;
        }

        protected override IEnumerable<CustomerPayment> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (ApiAdapter apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                QueryFactory factory = new QueryFactory();

                // The same filterPredicate limits the payment, line and line-type queries, so the
                // three result sets describe the same payments.
                var customerPayments = apiAdapter.FetchQuery<CustomerPaymentQueryDto>(this.PaymentQuery(factory, filterPredicate));

                // Lines are grouped by PaymentId. A payment with no lines gets no key, and
                // BuildCustomerPayment handles that case.
                var paymentInvoices = apiAdapter.FetchQuery<CustomerPaymentLineQueryDto>(this.PaymentLinesQuery(factory, filterPredicate))
                    .GroupBy(dto => dto.PaymentId)
                    .ToDictionary(invoiceDto => invoiceDto.Key, invoiceDto => invoiceDto.ToList());

                //get the line type for each Invoice
                var invoiceLineTypes = apiAdapter.FetchQuery<Tuple<int, int, int>>(this.InvoiceLineTypeQuery(factory, filterPredicate))
                    .ToDictionary(tuple => tuple.Item2, tuple => tuple.Item3);

                // These must be assigned before the projection below runs, because
                // BuildCustomerPayment reads them from the instance.
                this.AccountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
                this.CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(apiAdapter);

                var defaultAccountHelper = new DefaultAccountHelper();

                // A payment whose AccountId equals this id is reported as
                // DepositTo.UndepositedFunds. If the id is null, int-to-null comparison is false,
                // so every payment becomes AccountBalance.
                var undepositedFundsAccountId = defaultAccountHelper.GetUndepositedFundsAccountId(apiCompanyFile);

                // Select is deferred, so BuildCustomerPayment runs when the caller enumerates the
                // result, using the link tables as they are at that time.
                var customerPaymentsODataModels = customerPayments.Select(dto 
                    => BuildCustomerPayment(dto, paymentInvoices, invoiceLineTypes, undepositedFundsAccountId));

                return customerPaymentsODataModels;
            }
        }

        private CustomerPayment BuildCustomerPayment(
            CustomerPaymentQueryDto dto, 
            IDictionary<int, List<CustomerPaymentLineQueryDto>> paymentInvoices, 
            IDictionary<int, int> invoiceLinesType, 
            int? undepositedFundsAccountId)
        {
            // Payments without lines get an empty sequence, which yields an empty Invoices list.
            var invoices = paymentInvoices.ContainsKey(dto.PaymentId)
                ? paymentInvoices[dto.PaymentId]
                : Enumerable.Empty<CustomerPaymentLineQueryDto>();
            // A missing Uid becomes Guid.Empty. When ForeignCurrencyId is null, both
            // AmountReceivedForeign and ForeignCurrency are null.
            var customerPaymentOdata = new CustomerPayment
                           {
                               DepositTo = dto.AccountId == undepositedFundsAccountId ? DepositTo.UndepositedFunds : DepositTo.AccountBalance,
                               RowVersion = dto.RowVersion,
                               UID = dto.Uid.GetValueOrDefault(),
                               Customer = dto.Customer.ConvertToCardLink<CustomerLink>(),
                               Account = this.AccountLinks[dto.AccountId],
                               ReceiptNumber = dto.ReceiptNumber,
                               Date = dto.DateOccurred,
                               PaymentMethod = dto.PaymentMethod,
                               Memo = dto.Memo,
                               AmountReceived = dto.AmountReceived.GetValueOrDefault(),
                               AmountReceivedForeign = dto.ForeignCurrencyId == null ? null : dto.AmountReceivedForeign,
                               ForeignCurrency = dto.ForeignCurrencyId == null ? null : this.CurrencyLinks[dto.ForeignCurrencyId.Value],
                               CurrencyExchangeRate = dto.CurrencyExchangeRate,
                               Invoices = BuildCustomerPaymentLines(invoices, invoiceLinesType).ToList(),
                               TransactionUID = dto.TransactionUid
                           };

            // Invoices was materialised with ToList, so this loop changes the line objects held by
            // the payment. For home-currency payments it nulls every line's foreign amount,
            // matching AmountReceivedForeign.
            if (dto.ForeignCurrencyId == null)
            {
                foreach (var customerPaymentLine in customerPaymentOdata.Invoices)
                {
                    customerPaymentLine.AmountAppliedForeign = null;
                }
            }

            return customerPaymentOdata;
        }

        private IEnumerable<CustomerPaymentLine> BuildCustomerPaymentLines(
            IEnumerable<CustomerPaymentLineQueryDto> invoices,
            IDictionary<int, int> invoiceLinesType)
        {
            // Deferred. BuildCustomerPayment's ToList runs the mapping exactly once per line.
            return invoices.Select(line => BuildCustomerPaymentLine(line, invoiceLinesType));
        }

        private CustomerPaymentLine BuildCustomerPaymentLine(
            CustomerPaymentLineQueryDto invoiceDto, 
            IDictionary<int, int> invoiceLinesType)
        {
            // populate if this should be a service or Item linelayout type
            invoiceDto.InvoiceLineType = invoiceDto.InvoiceId.HasValue && invoiceLinesType.ContainsKey(invoiceDto.InvoiceId.Value) 
                ? invoiceLinesType[invoiceDto.InvoiceId.Value] 
                : (int?) null;
            // InvoiceLineType was just written onto the input dto, and GetInvoiceLayoutType reads
            // it from there. A SaleEvent line maps as an invoice link unless the invoice is
            // purged.
            if (invoiceDto.Type == (int)VALNEVIK.Huxley.API.Enums.CustomerPaymentItemType.SaleEvent)
            {
                    return !invoiceDto.IsInvoicePurged
                       ? MapHuxleyLlblEntityToSaleEventLink(invoiceDto)
                       : MapHuxleyLlblEntityToSaleEventPurgedLink(invoiceDto);
            }

            // SaleOrder lines become order links. Any other Type yields null instead of a line.
            return invoiceDto.Type == (int)VALNEVIK.Huxley.API.Enums.CustomerPaymentItemType.SaleOrder
                       ? MapHuxleyLlblEntityToSaleOrderLink(invoiceDto)
                       : null;
        }

        /// <summary>
        /// Keeps the invoice's Uid and number. The layout comes from the looked-up line type or the
        /// stored layout.
        /// </summary>
        private CustomerPaymentLine MapHuxleyLlblEntityToSaleEventLink(CustomerPaymentLineQueryDto invoiceDto)
        {
            CustomerPaymentLine result = new CustomerPaymentLine();

            result.RowID = invoiceDto.RecordId;
            result.AmountApplied = invoiceDto.Amount;
            result.AmountAppliedForeign = invoiceDto.AmountForeign;
            result.GainOrLoss = invoiceDto.GainOrLoss;
            result.UID = invoiceDto.InvoiceUid.GetValueOrDefault();
            result.InvoiceType = GetInvoiceLayoutType(invoiceDto);
            result.Type = CustomerPaymentLineType.Invoice;

            result.Number = invoiceDto.InvoiceNumber;

            return result;
        }

        /// <summary>
        /// Without a looked-up line type, the stored layout is cast directly, and a null stored
        /// layout becomes the cast of 0. Otherwise each listed Huxley line type maps to the
        /// matching layout, and any other value becomes Service. For example, a line type of Item
        /// returns InvoiceLayoutType.Item.
        /// </summary>
        internal static InvoiceLayoutType GetInvoiceLayoutType(CustomerPaymentLineQueryDto invoice)
        {
            if (!invoice.InvoiceLineType.HasValue)
            {
                return (InvoiceLayoutType)invoice.InvoiceLayoutType.GetValueOrDefault();
            }
            switch ((HuxleyInvoiceLineType)invoice.InvoiceLineType)
            {
                case HuxleyInvoiceLineType.Item:
                    return InvoiceLayoutType.Item;
                case HuxleyInvoiceLineType.Miscellaneous:
                    return InvoiceLayoutType.Miscellaneous;
                case HuxleyInvoiceLineType.Professional:
                    return InvoiceLayoutType.Professional;
                case HuxleyInvoiceLineType.Service:
                    return InvoiceLayoutType.Service;
                case HuxleyInvoiceLineType.TimeBilling:
                    return InvoiceLayoutType.TimeBilling;
                case HuxleyInvoiceLineType.PreConversion:
                    return InvoiceLayoutType.PreConversion;
                default:
                    return InvoiceLayoutType.Service;
            }
        }

        /// <summary>
        /// A purged invoice keeps its amounts but has no identity. UID is Guid.Empty, Uri and
        /// Number are null, and InvoiceType is the cast of -1.
        /// </summary>
        private static CustomerPaymentLine MapHuxleyLlblEntityToSaleEventPurgedLink(CustomerPaymentLineQueryDto invoiceDto)
        {
            CustomerPaymentLine result = new CustomerPaymentLine();

            result.RowID = invoiceDto.RecordId;
            result.AmountApplied = invoiceDto.Amount;
            result.AmountAppliedForeign = invoiceDto.AmountForeign;
            result.GainOrLoss = invoiceDto.GainOrLoss;
            result.UID = Guid.Empty;
            result.Uri = null;
            result.InvoiceType = (InvoiceLayoutType)(-1);
            result.Type = CustomerPaymentLineType.PurgedInvoice;

            result.Number = null;

            return result;
        }

        /// <summary>
        /// A missing OrderUid gives Guid.Empty, and a missing OrderLayoutType is taken as Service.
        /// The layout then goes through two conversions, to an order layout and then to an invoice
        /// layout. GainOrLoss is left at its default.
        /// </summary>
        private static CustomerPaymentLine MapHuxleyLlblEntityToSaleOrderLink(CustomerPaymentLineQueryDto orderDto)
        {
            var result = new CustomerPaymentLine
            {
                RowID = orderDto.RecordId,
                AmountApplied = orderDto.Amount,
                AmountAppliedForeign = orderDto.AmountForeign,
                UID = (orderDto.OrderUid.HasValue) ? orderDto.OrderUid.GetValueOrDefault() : Guid.Empty,
                InvoiceType = Extensions.MapToInvoiceLayoutType(Extensions.MapToOrderLayoutType(orderDto.OrderLayoutType.GetValueOrDefault(HuxleyEnums.LayoutType.Service))),
                Type = CustomerPaymentLineType.Order,
                Number = orderDto.OrderNumber
            };

            return result;
        }
    }
}
