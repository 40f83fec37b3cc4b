/*
 * Turns AccountRight business-event records into DebitSettlement API objects and lets OData filter
 * paths on those objects resolve to database columns. The static constructor maps each supported
 * property path to a column, adding a left join when the column sits on an aliased bill event or
 * supplier card. GetEntities uses one adapter to run the settlement query and the line query with
 * the same filter predicate and to read the currency links. It then builds each settlement in
 * memory from these dictionaries, attaching its lines in line-number order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class DebitSettlementRepositoryQueryHelperEx : QueryHelperEx<DebitSettlement>
    {
        private const BusinessEventOfType BusinessEventType = BusinessEventOfType.DebitSettlement;
        
        /// <summary>
        /// Aliases keep the joined card and the second BusinessEvent row (the bill) apart from the
        /// main BusinessEvent table in one query.
        /// </summary>
        private const string AliasSupplier = "alias_supplier";
        private const string AliasBillEvent = "alias_bill";
        private const string AliasPurchaseEventLine = "alias_purchaseEventLine";

        /// <summary>
        /// Runs once for the type, so these path-to-column entries are shared by every instance and
        /// are in place before any query is built.
        /// </summary>
        static DebitSettlementRepositoryQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName<DebitSettlement>(i => i.UID)] = new PropertyMapEntry(BusinessEventFields.Uid);
            // The API's Number is stored in the event's Description column, and DebitAmount in
            // CachedAmount.
            PropertyMapCache[GetFullODataPropertyPathName<DebitSettlement>(i => i.Number)] = new PropertyMapEntry(BusinessEventFields.Description);
            PropertyMapCache[GetFullODataPropertyPathName<DebitSettlement>(i => i.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred);
            PropertyMapCache[GetFullODataPropertyPathName<DebitSettlement>(i => i.DebitAmount)] = new PropertyMapEntry(BusinessEventFields.CachedAmount);
            
            // The settlement's PurchaseEventId is matched to the bill event's RecordId. A left
            // join keeps settlements that have no bill.
            PropertyMapCache[GetFullODataPropertyPathName<DebitSettlement>(i => i.DebitFromBill.UID)] = new PropertyMapEntry(BusinessEventFields.Uid.SetObjectAlias(AliasBillEvent),
                (factory, query) => query.LeftJoin(factory.BusinessEvent.As(AliasBillEvent)).On(BusinessEventFields.PurchaseEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasBillEvent)));

            // Supplier.UID and Supplier.DisplayID register the same join under the same alias and
            // differ only in the selected column.
            PropertyMapCache[GetFullODataPropertyPathName<DebitSettlement>(i => i.Supplier.UID)] = new PropertyMapEntry(
                   CardFields.Uid.SetObjectAlias(AliasSupplier),
                   (factory, query) => query.LeftJoin(factory.Card.As(AliasSupplier)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier)));

            PropertyMapCache[GetFullODataPropertyPathName<DebitSettlement>(i => i.Supplier.DisplayID)] = new PropertyMapEntry(
                    CardFields.CardIdentifier.SetObjectAlias(AliasSupplier),
                    (factory, query) => query.LeftJoin(factory.Card.As(AliasSupplier)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier)));
        }

        public DebitSettlementRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override IEnumerable<DebitSettlement> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, List<DebitSettlementLineDto>> lines;
            Dictionary<int, CurrencyLink> currencies;
            Dictionary<int, DebitSettlementDto> debitSettlements;
            
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                // Keyed by RecordId. ToDictionary throws if two rows share a RecordId.
                debitSettlements = apiAdapter.FetchQuery(DebitSettlementsQuery(filterPredicate)).ToDictionary(i => i.RecordId);
                // Lines are grouped by their RecordId, which is the key later looked up with each
                // settlement's RecordId.
                lines = apiAdapter.FetchQuery(DebitSettlementLinesQuery(filterPredicate)).GroupBy(l => l.RecordId).ToDictionary(g => g.Key, g => g.ToList());
                
                // Every fetch happens inside the using block. The projection below only reads
                // these in-memory dictionaries, so it still works after the adapter is disposed.
                currencies = apiAdapter.GetCurrencyLinks();
            }
            
            // A settlement with no fetched lines gets an empty list, so its Lines becomes empty
            // rather than null.
            Func<int, List<DebitSettlementLineDto>> fetchLines = i => lines.ContainsKey(i) ? lines[i] : new List<DebitSettlementLineDto>();

            // The projection is lazy and runs each time the caller enumerates the result.
            return debitSettlements
                .Select(ds => new Tuple<DebitSettlementDto, List<DebitSettlementLineDto>>(ds.Value, fetchLines.Invoke(ds.Key)))
                .Select(entry =>
                {
                    var ds = entry.Item1;
                    var debitSettlementLines = entry.Item2;

                    // ChangeCtr becomes RowVersion through ToLong. A missing CachedAmount becomes
                    // 0.
                    return new DebitSettlement
                    {
                        UID = ds.UID,
                        RowVersion = ds.ChangeCtr.ToLong(),
                        Number = ds.Description,
                        Date = ds.DateOccurred,
                        DebitAmount = ds.CachedAmount.GetValueOrDefault(),
                        Memo = ds.Memo,
                        
                        DebitFromBill = ((object)ds.PurchaseEventUID).Maybe(_ => new BillLink
                                {
                                    UID = ds.PurchaseEventUID.GetValueOrDefault(),
                                    Number = ds.PurchaseEventDescription
                                }, 
                                 (BillLink) null),
                        
                        Supplier = ds.SupplierLink.ConvertToCardLink<SupplierLink>(),

                        ForeignCurrency = ds.ForeignCurrencyId.HasValue && currencies.TryGetValue(ds.ForeignCurrencyId.Value, out var cl) ? cl : null,

                        Lines = debitSettlementLines
                            .OrderBy(dto => dto.LineNumber)
                            .Select(csLine =>
                            {
                                // The line type decides which link fields are copied. A type not
                                // handled in the switch leaves Purchase at its default.
                                var lineType = csLine.ConvertToDebitSettlementLineType();
                                
                                var line = new DebitSettlementLine
                                {
                                    Type = lineType,
                                    AmountApplied = csLine.Amount
                                };

                                switch(lineType)
                                {
                                    // A bill link takes the bill UID and description but no Type.
                                    // A missing BillUID becomes Guid.Empty.
                                    case DebitSettlementLineType.Bill:
                                        line.Purchase = new PurchaseLink
                                        {
                                            UID = csLine.BillUID.GetValueOrDefault(),
                                            Number = csLine.BillDescription
                                        };
                                        break;

                                    case DebitSettlementLineType.Order:
                                        line.Purchase = CreatePurchaseOrderLink(csLine);
                                        break;

                                    // Discount lines refer to no purchase.
                                    case DebitSettlementLineType.Discount:
                                        line.Purchase = null;
                                        break;
                                }

                                return line;
                            })
                            .ToList()
                    };
                });
        }

        /// <summary>
        /// Builds the link for an order line and marks it as PurchaseType.Order. A null OrderUID
        /// becomes Guid.Empty.
        /// </summary>
        private static PurchaseLink CreatePurchaseOrderLink(DebitSettlementLineDto line)
        {
            return new PurchaseLink()
            {
                UID = line.OrderUID.GetValueOrDefault(),
                Number = line.OrderDescription,
                Type = PurchaseType.Order
            };
        }

        /// <summary>
        /// A single settlement is selected by its business event Uid.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BusinessEventFields.Uid == id;
        }
    }
}
