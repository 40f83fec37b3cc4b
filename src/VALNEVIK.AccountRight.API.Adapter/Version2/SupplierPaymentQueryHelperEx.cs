/*
 * Reads supplier payments from an AccountRight company file and turns them into API
 * SupplierPayment contracts with their lines. The static constructor registers how OData property
 * paths map to database fields, plus any join each path needs. GetEntities runs several queries
 * with the same filter predicate under one adapter, keys the rows by record id in dictionaries,
 * and then builds each payment in memory. Each line is classified and linked to its bill or
 * purchase order, with a layout type taken from the line-type dictionaries. GetCustomerFormInfo
 * turns a payment UID into its record id so a form can be printed.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using DocumentAction = VALNEVIK.AccountRight.API.Version2.Contracts.DocumentAction;
using DefaultAccountSettingType = VALNEVIK.Huxley.API.Entities.DefaultAccountSettingType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class SupplierPaymentQueryHelperEx : QueryHelperEx<SupplierPayment>, ICustomerFormQueryHelper<SupplierPayment>
    {
        private const BusinessEventOfType BusinessEventType = BusinessEventOfType.SupplierPayment;

        /// <summary>
        /// Named table aliases let a query join the same table in different roles without name
        /// clashes. Both supplier entries below join Card under AliasSupplier, so they refer to the
        /// same Card row.
        /// </summary>
        private const string AliasSupplier = "alias_supplier";
        private const string AliasCurrency = "alias_currency";
        private const string AliasPurchase = "alias_purchaseevent";
        private const string AliasPurchaseLines = "alias_purchaseeventlines";
        private const string AliasCreatedByScreen = "alias_createdbyscreen";
        private const string AliasLayout = "alias_layout";
        private const string AliasPurchaseOrder = "alias_purchaseorder";
        private const string AliasPurchaseOrderLines = "alias_purchaseorderlines";

        /// <summary>
        /// Account links keyed by account record id. GetEntities fills this, and it is read while
        /// each payment is mapped. A payment whose AccountID has no entry makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<int, AccountLink> AccountLinks { get; set; }

        static SupplierPaymentQueryHelperEx()
        {
            #region Property map

            // Each entry maps an OData path to a column. Where the column is on another table, the
            // entry also has a delegate that adds the join, so a filter or sort on Account,
            // Supplier or ForeignCurrency pulls in that table.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.UID)] = new PropertyMapEntry(BusinessEventFields.Uid);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Account.UID)] = new PropertyMapEntry(AccountFields.Uid, (factory, query) => query.InnerJoin(factory.Account).On(BusinessEventFields.AccountId == AccountFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Supplier.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasSupplier), (factory, query) => query.InnerJoin(factory.Card.As(AliasSupplier)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier)));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.ForeignCurrency.UID)] = new PropertyMapEntry(CurrencyFields.Uid.SetObjectAlias(AliasCurrency), (factory, query) => query.InnerJoin(factory.Currency.As(AliasCurrency)).On(BusinessEventFields.ForeignCurrencyId == CurrencyFields.RecordId.SetObjectAlias(AliasCurrency)));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Supplier.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasSupplier), (factory, query) => query.InnerJoin(factory.Card.As(AliasSupplier)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier)));
            // The payment number is stored in the business event's Description column, and the
            // amounts below come from its cached amount columns.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.PaymentNumber)] = new PropertyMapEntry(BusinessEventFields.Description);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.AmountPaid)] = new PropertyMapEntry(BusinessEventFields.CachedAmount);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.AmountPaidForeign)] = new PropertyMapEntry(BusinessEventFields.CachedAmountForeign);

            #endregion
        }

        public SupplierPaymentQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter) { }

        /// <summary>
        /// All four queries share filterPredicate, so the lines and line types fetched match the
        /// filtered payments. The final projection is deferred, so the mapping only runs when the
        /// caller enumerates the result.
        /// </summary>
        protected override IEnumerable<SupplierPayment> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            IDictionary<int, SupplierPaymentDto> paymentsDictionary;
            Dictionary<int, List<SupplierPaymentLineDto>> lines;
            Dictionary<int, List<BusinessEventLineTypes>> purchaseEventLineTypes;
            Dictionary<int, PurchaseOrderLineTypes> purchaseOrderLineTypes;
            AccountLink linkedAccount;

            using (ApiAdapter apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                // Keyed by payment record id. A duplicate RecordID would make ToDictionary throw
                // ArgumentException.
                paymentsDictionary = apiAdapter.FetchQuery(SupplierPaymentsQuery(filterPredicate)).ToDictionary(i => i.RecordID);
                
                // Line rows carry their payment's RecordID, so grouping gives each payment its own
                // list of lines.
                lines = apiAdapter.FetchQuery(SupplierPaymentLinesQuery(filterPredicate))
                    .GroupBy(l => l.RecordID)
                    .ToDictionary(
                        g => g.Key,
                        g => g.ToList()
                    );

                // For each purchase event, the list of its line types. DetectBillLayoutType uses
                // this to work out a bill's layout.
                purchaseEventLineTypes = apiAdapter.FetchQuery(SupplierPaymentPurchaseEventLineTypeQuery(filterPredicate))
                    .GroupBy(l => l.PurchaseEventId)
                    .ToDictionary(
                        pair => pair.Key,
                        pair => pair.Select(p => p.LineType).ToList()
                    );

                // Only one line type is kept per purchase order. A repeated PurchaseOrderId would
                // make ToDictionary throw.
                purchaseOrderLineTypes = apiAdapter.FetchQuery(SupplierPaymentPurchaseOrderLineTypeQuery(filterPredicate))
                    .ToDictionary(
                        pair => pair.PurchaseOrderId,
                        pair => pair.LineType
                    );

                AccountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);

                // This can be null when the file has no electronic payments account; the PayFrom
                // check below treats null as no match.
                linkedAccount = GetElectronicPaymentsLinkedAccount(apiCompanyFile)
                    .Maybe(t => t.Account);
            }

            // need to assign an empty list for any payment with no lines
            Func<int, List<SupplierPaymentLineDto>> fetchLines = i => lines.ContainsKey(i)
                ? lines[i]
                : new List<SupplierPaymentLineDto>();

            // Pairs each payment with its lines, or with an empty list when it has none.
            var result = paymentsDictionary
                .Select(cs => new Tuple<SupplierPaymentDto, List<SupplierPaymentLineDto>>(cs.Value, fetchLines(cs.Key)))
                .Select(i =>
                {
                    var payment = i.Item1;
                    var lines1 = i.Item2;

                    // The foreign amount and the currency link are filled only when the payment's
                    // currency link has a UID. Otherwise both are left null.
                    var ret = new SupplierPayment
                    {
                        UID = payment.UID,
                        RowVersion = payment.ChangeCtr.ToLong(),
                        Account = AccountLinks[payment.AccountID],
                        AmountPaid = payment.AmountPaid,
                        AmountPaidForeign = payment.CurrencyLink?.Uid == null ? (decimal?)null : payment.AmountPaidForeign,
                        ComplianceRegion = apiCompanyFile.GetComplianceRegion(),
                        Date = payment.Date,
                        DeliveryStatus = (DocumentAction)payment.DeliveryIntention,
                        Memo = payment.Memo,
                        PayeeAddress = payment.Address,
                        PaymentNumber = payment.Description,
                        StatementParticulars = payment.Text01,
                        Supplier = payment.SupplierLink.ConvertToCardLink<SupplierLink>(),
                        ForeignCurrency = payment.CurrencyLink?.Uid == null ? null : new CurrencyLink
                        {
                            UID = payment.CurrencyLink.Uid.Value,
                            Name = payment.CurrencyLink.Name,
                            Code = payment.CurrencyLink.Code
                        },
                        CurrencyExchangeRate = payment.CurrencyExchangeRate,
                    };

                    // Statement code and reference are mapped only for Australian files. For any
                    // other region they stay unset.
                    if (ret.ComplianceRegion == ComplianceRegion.Australia)
                    {
                        ret.StatementCode = payment.Text02;
                        ret.StatementReference = payment.Text03;
                    }

                    // For example, if the electronic payments account has UID X and the payment's
                    // account is also X, PayFrom is ElectronicPaymentsAccount. For any other
                    // account, or when no such account exists, PayFrom is Account.
                    ret.PayFrom = (linkedAccount != null && linkedAccount.UID == ret.Account.UID) ? PayFrom.ElectronicPaymentsAccount : PayFrom.Account;

                    // Foreign line amounts are passed on only when the payment itself has a
                    // foreign currency.
                    ret.Lines = MapLines(lines1, purchaseEventLineTypes, purchaseOrderLineTypes, payment.CurrencyLink?.Uid != null);
                    return ret;
                });

            return result;
        }

        private LinkedAccount GetElectronicPaymentsLinkedAccount(ApiCompanyFile accountRightCompanyFile)
        {
            var repository = new LinkedAccountsRepositoryQueryHelperEx(RequestLogWriter);
            return repository.GetByDescription(accountRightCompanyFile, DefaultAccountSettingType.ElectronicPayments);
        }

        private IEnumerable<SupplierPaymentLine> MapLines(
            IEnumerable<SupplierPaymentLineDto> lines,
            IDictionary<int, List<BusinessEventLineTypes>> purchaseEventLineTypes,
            IDictionary<int, PurchaseOrderLineTypes> purchaseOrderLineTypes,
            bool isMC)
        {
            // ToList makes each payment's lines a finished list, so enumerating it again does not
            // repeat the mapping.
            return lines.Select(l => new SupplierPaymentLine
            {
                RowID = l.LineRecordId,
                Type = GetLineType(l),
                AmountApplied = l.Amount,
                AmountAppliedForeign = isMC ? l.AmountForeign : null,
                GainOrLossAmount = l.GainOrLoss,
                Purchase = CreatePurchaseLink(l, purchaseEventLineTypes, purchaseOrderLineTypes),
                RowVersion = l.ChangeCtr.ToLong()
            }).ToList();
        }
        
        /// <summary>
        /// PurchaseOrderItem gives PurchaseItem. BillLine gives Purged or Service, depending on
        /// whether the bill is purged. Any other type gives OnAccount.
        /// </summary>
        private static SupplierPaymentLineType GetLineType(SupplierPaymentLineDto line)
        {
            if (line.Type == BusinessEventLineTypes.PurchaseOrderItem)
                return SupplierPaymentLineType.PurchaseItem;
            if (line.Type == (BusinessEventLineTypes.BillLine))
            {
                return IsPurchaseEventPurged(line)
                    ? SupplierPaymentLineType.Purged
                    : SupplierPaymentLineType.Service;
            }
            return SupplierPaymentLineType.OnAccount;
        }

        private static bool IsPurchaseEventPurged(SupplierPaymentLineDto line)
        {
            // A bill line counts as purged when its purchase event is gone (null UID) or when it
            // was created by the purge-closed-bills screen.
            return line.PurchaseEventUID == null || (line.CreatedByScreen.HasValue && line.CreatedByScreen.Value == WindowID.PurgeClosedBills);
        }

        private static PurchaseLink CreatePurchaseLink(SupplierPaymentLineDto line, IDictionary<int, List<BusinessEventLineTypes>> purchaseEventLineTypes, IDictionary<int, PurchaseOrderLineTypes> purchaseOrderLineTypes)
        {
            // Only bill and purchase order lines get a link. On-account and any other types get
            // null.
            switch (line.Type)
            {
                case BusinessEventLineTypes.BillLine:
                    return CreatePurchaseEventLink(line, purchaseEventLineTypes);

                case BusinessEventLineTypes.PurchaseOrderItem:
                    return CreatePurchaseOrderLink(line, purchaseOrderLineTypes);

                default:
                    return null;
            }
        }

        private static PurchaseLink CreatePurchaseOrderLink(SupplierPaymentLineDto line, IDictionary<int, PurchaseOrderLineTypes> purchaseOrderLineTypes)
        {
            return new PurchaseLink
            {
                UID = line.PurchaseOrderUID.GetValueOrDefault(),
                Number = line.PurchaseOrderDescription,
                Type = PurchaseType.PurchaseOrder,
                LayoutType = (int)GetPurchaseOrderLayoutType(line, purchaseOrderLineTypes)
            };
        }

        private static BillLayoutType GetPurchaseOrderLayoutType(SupplierPaymentLineDto line, IDictionary<int, PurchaseOrderLineTypes> purchaseOrderLineTypes)
        {
            // When the order's record id has an entry in the dictionary, that line type is
            // converted to a layout. Otherwise the line's own Layout is cast, and a null Layout
            // gives 0. A null record id is looked up as 0.
            return !purchaseOrderLineTypes.ContainsKey(line.PurchaseOrderRecordId.GetValueOrDefault())
                ? (BillLayoutType)line.Layout.GetValueOrDefault()
                : purchaseOrderLineTypes[line.PurchaseOrderRecordId.GetValueOrDefault()].ConvertToBillLayoutType();
        }

        private static PurchaseLink CreatePurchaseEventLink(SupplierPaymentLineDto line, IDictionary<int, List<BusinessEventLineTypes>> purchaseEventLineTypes)
        {
            // Purged bills get no link, which matches their Purged line type.
            if (IsPurchaseEventPurged(line)) return null;

            return new PurchaseLink
            {
                UID = line.PurchaseEventUID.GetValueOrDefault(),
                Number = line.PurchaseEventDescription,
                Type = PurchaseType.Bill,
                LayoutType = (int)SupplierPaymentExtensions.Extensions.DetectBillLayoutType(line, purchaseEventLineTypes)
            };
        }

        protected override IPredicate GetSingleEntityPredicate(System.Guid id)
        {
            return BusinessEventFields.Uid == id;
        }

        protected int? GetEntityRecordId(ApiCompanyFile apiCompanyFile, System.Guid id)
        {
            // Reuses the payment query filtered to a single UID and returns null when no payment
            // matches.
            using (ApiAdapter apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                var item = apiAdapter.FetchQuery(SupplierPaymentsQuery(GetSingleEntityPredicate(id))).FirstOrDefault();

                return item?.RecordID;
            }
        }

        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, System.Guid id, string templateName)
        {
            // The cast throws InvalidCastException if the context is some other IApiCompanyFile
            // implementation.
            var apiCompanyFile = (ApiCompanyFile)context;
            var recordId = GetEntityRecordId(apiCompanyFile, id);

            // Returns null when no payment has this UID. Otherwise it pairs the record id with the
            // requested template name.
            return recordId == null ? null : new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName };
        }
     }
}
