/*
 * Builds the QuerySpec queries behind supplier payments. There is a key query, a query for the
 * payment headers with supplier card and foreign currency, a query for the payment lines with the
 * bill or purchase order each line pays, and two queries giving the line types of those bills and
 * orders. Every query is restricted by the shared PaySupplier predicate and then ANDs in the
 * caller's predicate, so one predicate over payment fields picks the same payments in all four
 * list queries. The line-type results carry the bill id or order id, which match
 * PurchaseEventRecordId or PurchaseOrderRecordId on the payment lines.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class SupplierPaymentQueryHelperEx
    {
        /// <summary>
        /// Names the payment lines in queries that also read other lines. The bill line-type query
        /// takes BusinessEventLine twice, and without distinct aliases the two copies' fields could
        /// not be told apart.
        /// </summary>
        private const string AliasPaymentLine = "alias_paymentline";

        /// <summary>
        /// Built once and shared by all five queries; BusinessEventType is cast to int to compare
        /// with the Type field.
        /// </summary>
        private static readonly IPredicate PaySupplier = BusinessEventFields.Type == (int)BusinessEventType;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException on a key that is not a GUID; PaySupplier keeps the
            // UID of any other kind of business event from matching.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & PaySupplier);
        }

        /// <summary>
        /// The supplier payments (pay bills) the filter selects, with their supplier and foreign currency.
        /// </summary>
        private static DynamicQuery<SupplierPaymentDto> SupplierPaymentsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Card and currency are joined under aliases, and every field read from them must
            // carry the same alias to bind to the joined table. Both are left joins, so a payment
            // with no supplier card or no foreign currency is still returned with those link
            // fields null. AmountPaid and AmountPaidForeign come from the event's cached amounts,
            // and rows are ordered by payment record id.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card.As(AliasSupplier)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier))
                    .LeftJoin(factory.Currency.As(AliasCurrency)).On(BusinessEventFields.ForeignCurrencyId == CurrencyFields.RecordId.SetObjectAlias(AliasCurrency)))
                .Select(() => new SupplierPaymentDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    AccountID = BusinessEventFields.AccountId.ToValue<int>(),
                    AmountPaid = BusinessEventFields.CachedAmount.ToValue<decimal>(),
                    AmountPaidForeign = BusinessEventFields.CachedAmountForeign.ToValue<decimal?>(),
                    Date = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    DeliveryIntention = BusinessEventFields.DocumentActionIntended.ToValue<int>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    Address = BusinessEventFields.Address.ToValue<string>(),
                    Description = BusinessEventFields.Description.ToValue<string>(),
                    Text01 = BusinessEventFields.Text01.ToValue<string>(),
                    Text02 = BusinessEventFields.Text02.ToValue<string>(),
                    Text03 = BusinessEventFields.Text03.ToValue<string>(),
                    SupplierLink = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasSupplier).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSupplier).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSupplier).ToValue<string>()
                    },
                    CurrencyLink = new CurrencyLinkQueryDto
                    {
                        Uid = CurrencyFields.Uid.SetObjectAlias(AliasCurrency).ToValue<Guid?>(),
                        Code = CurrencyFields.Code.SetObjectAlias(AliasCurrency).ToValue<string>(),
                        Name = CurrencyFields.Name.SetObjectAlias(AliasCurrency).ToValue<string>()
                    },
                    CurrencyExchangeRate = BusinessEventFields.CurrencyExchangeRate.ToValue<decimal?>()
                })
                .Where(PaySupplier)
                .OrderBy(BusinessEventFields.RecordId.Ascending());
            // The caller's predicate is ANDed after PaySupplier, so it can narrow payments but
            // cannot admit other event types.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The lines of those payments, each with the bill (its number, layout and the screen that made it) or purchase order
        /// (its number and layout) it pays.
        /// </summary>
        private static DynamicQuery<SupplierPaymentLineDto> SupplierPaymentLinesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // COALESCE gives the first non-null of the bill's Layout property and the order's.
            // Example: a line paying a bill whose Layout property holds 5 gets 5. A line paying an
            // order finds no bill property row, so the order's value is used. With neither
            // present, Layout is null. The alias AliasLayout + "_order" must be spelled the same
            // here as in the joins below.
            var layout = new EntityField2("Layout", new DbFunctionCall("COALESCE({0}, {1})", new object[]
            {
                EventPropertyFields.ValueInt.SetObjectAlias(AliasLayout), PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout + "_order")
            }));
            // The bill is a second copy of BusinessEvent under AliasPurchase, so its fields never
            // mix with the payment's. Its CreatedByScreen and Layout properties are two separate
            // joins to EventProperty, and the order's Layout is joined from PurchaseOrderProperty.
            // Each property's name test sits in the ON clause, so a missing property gives nulls
            // rather than dropping the line. RecordID is the parent payment's id, and rows come
            // grouped by payment in line number order.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.BusinessEvent.As(AliasPurchase)).On(BusinessEventLineFields.PurchaseEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasPurchase))
                    .LeftJoin(factory.EventProperty.As(AliasCreatedByScreen))
                        .On(EventPropertyFields.BusinessEventId.SetObjectAlias(AliasCreatedByScreen) == BusinessEventFields.RecordId.SetObjectAlias(AliasPurchase)
                            & EventPropertyFields.Name.SetObjectAlias(AliasCreatedByScreen) == EventPropertyKeys.CreatedByScreen)
                    .LeftJoin(factory.EventProperty.As(AliasLayout))
                        .On(EventPropertyFields.BusinessEventId.SetObjectAlias(AliasLayout) == BusinessEventFields.RecordId.SetObjectAlias(AliasPurchase)
                            & EventPropertyFields.Name.SetObjectAlias(AliasLayout) == EventPropertyKeys.Layout)
                    .LeftJoin(factory.PurchaseOrder.As(AliasPurchaseOrder)).On(BusinessEventLineFields.PurchaseOrderId == PurchaseOrderFields.RecordId.SetObjectAlias(AliasPurchaseOrder))
                    .LeftJoin(factory.PurchaseOrderProperty.As(AliasLayout + "_order"))
                        .On(PurchaseOrderPropertyFields.PurchaseOrderId.SetObjectAlias(AliasLayout + "_order") == PurchaseOrderFields.RecordId.SetObjectAlias(AliasPurchaseOrder)
                            & PurchaseOrderPropertyFields.Name.SetObjectAlias(AliasLayout + "_order") == EventPropertyKeys.Layout))
                .Select(() => new SupplierPaymentLineDto
                {
                    RecordID = BusinessEventLineFields.ParentId.ToValue<int>(),
                    LineRecordId = BusinessEventLineFields.RecordId.ToValue<int>(),
                    Type = BusinessEventLineFields.Type.ToValue<BusinessEventLineTypes>(),
                    ChangeCtr = BusinessEventLineFields.ChangeCtr.ToValue<byte[]>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    AmountForeign = BusinessEventLineFields.AmountForeign.ToValue<decimal?>(),
                    CreatedByScreen = EventPropertyFields.ValueInt.SetObjectAlias(AliasCreatedByScreen).ToValue<WindowID?>(),
                    Layout = layout.ToValue<int?>(),
                    PurchaseEventUID = BusinessEventFields.Uid.SetObjectAlias(AliasPurchase).ToValue<Guid?>(),
                    PurchaseEventRecordId = BusinessEventLineFields.PurchaseEventId.ToValue<int?>(),
                    PurchaseEventDescription = BusinessEventFields.Description.SetObjectAlias(AliasPurchase).ToValue<string>(),
                    PurchaseOrderUID = PurchaseOrderFields.Uid.SetObjectAlias(AliasPurchaseOrder).ToValue<Guid?>(),
                    PurchaseOrderRecordId = BusinessEventLineFields.PurchaseOrderId.ToValue<int?>(),
                    PurchaseOrderDescription = PurchaseOrderFields.Description.SetObjectAlias(AliasPurchaseOrder).ToValue<string>()
                })
                .Where(PaySupplier)
                .OrderBy(BusinessEventLineFields.ParentId.Ascending(), BusinessEventLineFields.LineNumber.Ascending());
            // Unaliased BusinessEvent fields in the caller's predicate refer to the payment, not
            // the bill, since every bill field carries AliasPurchase.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The lines of the bills those payments pay (each line's type, in order), for the layout of a bill that names none.
        /// </summary>
        private static DynamicQuery<SupplierPaymentPurchaseEventLineDto> SupplierPaymentPurchaseEventLineTypeQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Starts from the bill lines under AliasPurchaseLines, joins the payment lines whose
            // PurchaseEventId is that bill, then joins the payment event so PaySupplier and the
            // caller's predicate apply to the payment. A bill paid by two lines in the selected
            // payments therefore has each of its lines listed twice. Rows are ordered by bill,
            // then line number.
            var query = factory.Create()
                .From(factory.BusinessEventLine.As(AliasPurchaseLines)
                    .InnerJoin(factory.BusinessEventLine.As(AliasPaymentLine)).On(BusinessEventLineFields.PurchaseEventId.SetObjectAlias(AliasPaymentLine) == BusinessEventLineFields.ParentId.SetObjectAlias(AliasPurchaseLines))
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId.SetObjectAlias(AliasPaymentLine) == BusinessEventFields.RecordId))
                .Select(() => new SupplierPaymentPurchaseEventLineDto
                {
                    RecordId = BusinessEventLineFields.RecordId.SetObjectAlias(AliasPurchaseLines).ToValue<int>(),
                    PurchaseEventId = BusinessEventLineFields.ParentId.SetObjectAlias(AliasPurchaseLines).ToValue<int>(),
                    LineType = BusinessEventLineFields.Type.SetObjectAlias(AliasPurchaseLines).ToValue<BusinessEventLineTypes>()
                })
                .Where(PaySupplier)
                .OrderBy(BusinessEventLineFields.ParentId.SetObjectAlias(AliasPurchaseLines).Ascending(), BusinessEventLineFields.LineNumber.SetObjectAlias(AliasPurchaseLines).Ascending());
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The line type of each purchase order those payments pay (its first kind of line; headers, subtotals and freight
        /// left out), keyed by the order.
        /// </summary>
        private static DynamicQuery<SupplierPaymentPurchaseOrderLineDto> SupplierPaymentPurchaseOrderLineTypeQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // MIN over the line type values of each order yields the lowest remaining type.
            // Example: an order whose kept lines have type values 2 and 4 reports 2.
            var lineType = new EntityField2("LineType", new DbFunctionCall("MIN({0})", new object[] { PurchaseOrderLineFields.Type.SetObjectAlias(AliasPurchaseOrderLines) }));
            // Header, subtotal, footer and freight lines are removed before grouping, so an order
            // with only such lines gives no row. Grouping by order id alone means an order reached
            // through several payment lines still yields one row.
            var query = factory.Create()
                .From(factory.PurchaseOrderLine.As(AliasPurchaseOrderLines)
                    .InnerJoin(factory.BusinessEventLine.As(AliasPaymentLine)).On(BusinessEventLineFields.PurchaseOrderId.SetObjectAlias(AliasPaymentLine) == PurchaseOrderLineFields.ParentPurchaseOrderId.SetObjectAlias(AliasPurchaseOrderLines))
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId.SetObjectAlias(AliasPaymentLine) == BusinessEventFields.RecordId))
                .Select(() => new SupplierPaymentPurchaseOrderLineDto
                {
                    PurchaseOrderId = PurchaseOrderLineFields.ParentPurchaseOrderId.SetObjectAlias(AliasPurchaseOrderLines).ToValue<int>(),
                    LineType = lineType.ToValue<PurchaseOrderLineTypes>()
                })
                .Where(!PurchaseOrderLineFields.Type.SetObjectAlias(AliasPurchaseOrderLines).In(
                    (int)PurchaseOrderLineTypes.Header, (int)PurchaseOrderLineTypes.Subtotal, (int)PurchaseOrderLineTypes.Footer, (int)PurchaseOrderLineTypes.Freight) & PaySupplier)
                .GroupBy(PurchaseOrderLineFields.ParentPurchaseOrderId.SetObjectAlias(AliasPurchaseOrderLines));
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
