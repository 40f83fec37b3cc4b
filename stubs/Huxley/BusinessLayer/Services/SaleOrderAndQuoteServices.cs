// Stand-in for Huxley's sale order and sale quote services. They write an order or a quote as the sale event service
// writes an invoice (SaleEventServices.cs), on rows of their own, with nothing posted:
//   SaleOrder / SaleQuote {RecordId, Uid, ChangeCtr, LastModified, Description (the number; a blank one gets the next
//                      8-digit number), DateOccurred, CardId (the customer card), TermsId (a Term row of its own),
//                      ReferenceForCard, Address (ship to), Comment, PromisedDate, Memo, DeliveryIntention (int),
//                      CachedAmount (the sum of the financial lines' tax exclusive amounts, freight included),
//                      CachedTaxAmount (the sum of their tax), CachedAmountForeign, CachedTaxAmountForeign (null for the
//                      local currency), ForeignCurrencyId, CurrencyExchangeRate, CategoryId, SalesPersonId,
//                      ReferralSourceId, ShippingMethodId, Status}
//                     An order's Status is a SaleOrderStatus (a new order is Open; a save keeps the row's), and it also has
//                     AppliedAmount and AllocatedAmount (deposits paid; 0 for a new order, kept by a save; ...Foreign
//                     too); a quote's Status is the SaleQuoteStatus the adapter sets.
//   SaleOrderProperty {RecordId, SaleOrderId, Name, ValueInt} / SaleQuoteProperty {RecordId, SaleQuoteId, Name, ValueInt}:
//                      one per entry of the document's Properties (booleans as 0/1; Layout as the LayoutType number)
//   SaleOrderLine {..., ParentSaleOrderId} / SaleQuoteLine {..., ParentSaleQuoteId}: the fields of a BusinessEventLine
//                      (without IsCredit); Type is a SaleOrderLineTypes (SaleQuoteLineTypes) number: 1 an item line (ItemId
//                      set), a time billing line (ActivityId set) or a service line, 2 professional, 3 miscellaneous,
//                      8 header, 9 subtotal, 11 freight
//   TaxTransaction, TaxTransactionComponent: the tax of each financial line with a tax code, naming the line in
//                      SaleOrderLineId (SaleQuoteLineId), as EventRows.WriteTax writes it
// A save checks what the sale event service checks (the customer, the number, references, currency, the lines' accounts,
// jobs and tax codes) and writes the lines and their tax anew; a delete removes them with the properties and the Term row
// (an order with deposits paid cannot be deleted).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>Orders and quotes: T is the API face, TObject the object; the entity names are those of its rows.</summary>
    internal abstract class SaleDocumentService<T, TObject> : BusinessObjectService<T, TObject>
        where T : class
        where TObject : SaleDocumentObject, T, new()
    {
        private const int Basic = 1;

        /// <summary>SaleEventLineTypes of a line to the row's Type.</summary>
        private static readonly Dictionary<int, int> RowTypes = new Dictionary<int, int>
        {
            [SaleEventLineTypes.Item] = Basic,
            [SaleEventLineTypes.Service] = Basic,
            [SaleEventLineTypes.TimeBilling] = Basic,
            [SaleEventLineTypes.Professional] = 2,
            [SaleEventLineTypes.Miscellaneous] = 3,
            [SaleEventLineTypes.Header] = 8,
            [SaleEventLineTypes.SubTotal] = 9,
            [SaleEventLineTypes.Freight] = 11
        };

        protected SaleDocumentService(CompanyFile companyFile) : base(companyFile)
        {
            Sales = new SaleEventService(companyFile);
        }

        /// <summary>The sale event service, whose checks and row writing the document shares.</summary>
        protected SaleEventService Sales { get; }

        protected string LineEntity => EntityName + "Line";

        protected string LineParentField => "Parent" + EntityName + "Id";

        protected string PropertyEntity => EntityName + "Property";

        protected string PropertyParentField => EntityName + "Id";

        protected string TaxLineField => EntityName + "LineId";

        public override T GetNewItem() => new TObject { DateOccurred = DateUtility.TodayForClient() };

        protected void SetTax(TObject document, IList<object> lines, int lineIndex, ITaxCode taxCode)
            => SaleEventService.SetTax(SaleEventService.LineAt(lines, lineIndex), document.IsForeignSale, taxCode);

        protected void SetTaxInclusive(TObject document, IList<object> lines, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount)
            => SaleEventService.SetTaxInclusive(SaleEventService.LineAt(lines, lineIndex), document.IsForeignSale, document.CurrencyExchangeRate, taxCode, taxInclusiveAmount);

        protected override TObject Load(JObject row)
        {
            var document = Identify(new TObject(), row);
            document.EventId = row.GetString("Description");
            document.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            document.CardId = row.GetInt("CardId");
            document.ReferenceForCard = row.GetString("ReferenceForCard");
            document.Address = row.GetString("Address");
            document.Comment = row.GetString("Comment");
            document.PromisedDate = row.GetDate("PromisedDate");
            document.Memo = row.GetString("Memo");
            document.DocumentActionIntended = new DocumentActionNumber(row.GetInt("DeliveryIntention") ?? 0);
            document.CategoryId = row.GetInt("CategoryId");
            document.SalesPersonId = row.GetInt("SalesPersonId");
            document.ReferralSourceId = row.GetInt("ReferralSourceId");
            document.ShippingMethodId = row.GetInt("ShippingMethodId");
            document.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            document.CurrencyExchangeRate = EventRows.NullableDecimal(row, "CurrencyExchangeRate");
            document.ForeignCurrencyCode = Sales.CurrencyCode(document.ForeignCurrencyId);
            document.TermsId = row.GetInt("TermsId");
            Sales.LoadTerms(document.CreditTerms, document.TermsId);

            foreach (var propertyRow in Rows.Where(Store, PropertyEntity, PropertyParentField, document.Id))
            {
                var name = propertyRow.GetString("Name");
                var value = propertyRow.GetInt("ValueInt");
                if (name != null)
                    document.Properties[name] = new PropertyObject(name == EventPropertyKeys.IsTaxInclusiveOnScreen ? (object)(value.GetValueOrDefault() != 0) : value);
            }

            foreach (var lineRow in Rows.Where(Store, LineEntity, LineParentField, document.Id).OrderBy(r => r.GetInt("LineNumber") ?? int.MaxValue).ThenBy(r => r.GetInt("RecordId")))
                document.AddLine(Sales.LoadLine(lineRow, LineType(lineRow), TaxLineField));
            return document;
        }

        protected override void Validate(TObject document, JObject existingRow, ValidationErrors errors)
        {
            if (existingRow != null)
                CheckLineVersions(document);

            if (document.CardId == null)
                errors.Add(ValidationCodes.ValueRequired, nameof(ISaleDocument.CardId), "The customer is required.");
            else if (Rows.ById(Store, "Card", document.CardId) is JObject card)
            {
                if (card.GetInt("CardType") != (int)API.Enums.CardType.Customer)
                    errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleDocument.CardId), $"Card {document.CardId} is not a customer.");
            }
            else
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ISaleDocument.CardId), $"There is no card {document.CardId}.");
            if (existingRow != null && existingRow.GetInt("CardId") != null && existingRow.GetInt("CardId") != document.CardId)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleDocument.CardId), $"The customer of a {ObjectName} cannot change.");

            if (document.DateOccurred == default(DateTime))
                errors.Add(ValidationCodes.ValueRequired, nameof(ISaleDocument.DateOccurred), "The date is required.");

            var number = document.EventId?.Trim();
            if (!string.IsNullOrEmpty(number)
                && ObjectRows.Any(r => r.GetInt("RecordId") != document.Id && string.Equals(r.GetString("Description"), number, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ISaleDocument.EventId), $"Another {ObjectName} has the number {number}.");

            foreach (var reference in new[] { ("Category", document.CategoryId), ("Card", document.SalesPersonId), ("ReferralSource", document.ReferralSourceId), ("ShippingMethod", document.ShippingMethodId) })
                if (reference.Item2 != null && Rows.ById(Store, reference.Item1, reference.Item2) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, reference.Item1 + "Id", $"There is no {reference.Item1} {reference.Item2}.");

            if (document.ForeignCurrencyId != null)
            {
                if (Rows.ById(Store, "Currency", document.ForeignCurrencyId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(ISaleDocument.ForeignCurrencyId), $"There is no currency {document.ForeignCurrencyId}.");
                else if (document.CurrencyExchangeRate == null || document.CurrencyExchangeRate <= 0m)
                    errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleDocument.CurrencyExchangeRate), $"A foreign currency {ObjectName} needs a positive exchange rate.");
            }

            if (document.LineList.Count(l => l is SaleEventFreightLine) > 1)
                errors.Add(ValidationCodes.ValueOutOfRange, "Lines", $"A {ObjectName} has one freight line at most.");
            foreach (var line in document.LineList)
            {
                if (!(line is SaleEventLineObject))
                    errors.Add(ValidationCodes.ValueOutOfRange, "Lines", $"A line was not made by the {ObjectName} service.");
                else if (line is SaleEventFinancialLineObject financialLine)
                    Sales.ValidateLine(financialLine, errors);
            }
        }

        protected override void Write(TObject document, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            if (string.IsNullOrWhiteSpace(document.EventId))
                document.EventId = EventRows.NextNumber(ObjectRows.Where(r => r.GetInt("RecordId") != id).Select(r => r.GetString("Description")), string.Empty, 8);

            var isForeign = document.ForeignCurrencyId != null;
            var lines = document.LineList.Cast<SaleEventLineObject>().ToList();
            var financialLines = lines.OfType<SaleEventFinancialLineObject>().ToList();

            row.Set("Description", document.EventId.Trim());
            row.Set("DateOccurred", document.DateOccurred);
            row.Set("CardId", document.CardId);
            row.Set("ReferenceForCard", document.ReferenceForCard);
            row.Set("Address", document.Address);
            row.Set("Comment", document.Comment);
            row.Set("PromisedDate", document.PromisedDate);
            row.Set("Memo", document.Memo);
            row.Set("DeliveryIntention", (int)document.DocumentActionIntended);
            row.Set("CachedAmount", financialLines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", financialLines.Sum(l => EventRows.TaxTotal(l.TaxTransaction)));
            row.Set("CachedAmountForeign", isForeign ? financialLines.Sum(l => l.AmountForeign ?? 0m) : (decimal?)null);
            row.Set("CachedTaxAmountForeign", isForeign ? financialLines.Sum(l => SaleEventService.ForeignTaxOf(l.TaxTransaction)) : (decimal?)null);
            row.Set("ForeignCurrencyId", document.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", isForeign ? document.CurrencyExchangeRate : null);
            row.Set("CategoryId", document.CategoryId);
            row.Set("SalesPersonId", document.SalesPersonId);
            row.Set("ReferralSourceId", document.ReferralSourceId);
            row.Set("ShippingMethodId", document.ShippingMethodId);
            WriteStatus(document, row, isNew, isForeign);
            Sales.WriteTerms(document.CreditTerms, row);

            Rows.DeleteWhere(Store, PropertyEntity, PropertyParentField, id);
            foreach (var property in document.Properties)
            {
                var propertyRow = Rows.New(Store, PropertyEntity, false);
                propertyRow.Set(PropertyParentField, id);
                propertyRow.Set("Name", property.Key);
                propertyRow.Set("ValueInt", SaleEventService.PropertyValue(property.Value?.Value));
            }

            var nextLineId = Math.Max(Store.NextId(LineEntity), lines.Select(l => l.Id + 1).DefaultIfEmpty(1).Max());
            EventRows.DeleteLines(Store, id, LineEntity, LineParentField, TaxLineField);
            var lineNumber = 0;
            var subtotal = 0m;
            foreach (var line in lines)
            {
                if (line.Id == 0)
                    line.Id = nextLineId++;
                line.ChangeCtr = ChangeCounters.Next();
                if (line is SaleEventSubTotalLineObject subTotalLine)
                {
                    subTotalLine.Amount.Value = subtotal;
                    subtotal = 0m;
                }
                else if (line is SaleEventFinancialLineObject financialLine && !(line is SaleEventFreightLine))
                    subtotal += financialLine.Amount.Value;

                var lineRow = SaleEventService.LineRow(line, id, ++lineNumber, isForeign);
                lineRow.Remove("ParentId");
                lineRow.Remove("IsCredit");
                lineRow.Set(LineParentField, id);
                lineRow.Set("Type", RowTypes[line.LineType]);
                Store.Insert(LineEntity, lineRow);
                if (line is SaleEventFinancialLineObject taxedLine)
                    EventRows.WriteTax(Store, line.Id, taxedLine.TaxTransaction, TaxLineField);
            }
        }

        /// <summary>Writes the document's status (and, for an order, what has been paid of it).</summary>
        protected abstract void WriteStatus(TObject document, JObject row, bool isNew, bool isForeign);

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            EventRows.DeleteLines(Store, id, LineEntity, LineParentField, TaxLineField);
            Rows.DeleteWhere(Store, PropertyEntity, PropertyParentField, id);
            if (Rows.ById(Store, "Term", row.GetInt("TermsId")) is JObject terms && !Sales.IsTermUsedElsewhere(terms.GetInt("RecordId").Value, row))
                Store.Delete("Term", terms);
        }

        /// <summary>The SaleEventLineTypes kind of a line row.</summary>
        private static int LineType(JObject lineRow)
        {
            var type = lineRow.GetInt("Type") ?? 0;
            if (type == Basic)
                return lineRow.GetInt("ItemId") != null ? SaleEventLineTypes.Item
                    : lineRow.GetInt("ActivityId") != null ? SaleEventLineTypes.TimeBilling
                    : SaleEventLineTypes.Service;
            var kind = RowTypes.Where(t => t.Value == type).Select(t => (int?)t.Key).FirstOrDefault();
            return kind ?? throw new HuxleyDataException(ExceptionCode.huxleyError_None,
                $"Line {lineRow.GetInt("RecordId")} is of type {type}, which the sale service does not know.");
        }

        private void CheckLineVersions(TObject document)
        {
            foreach (var line in document.LineList.OfType<SaleEventLineObject>().Where(l => l.Id > 0))
            {
                var lineRow = Rows.ById(Store, LineEntity, line.Id);
                if (lineRow == null || lineRow.GetInt(LineParentField) != document.Id)
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {document.EventId} was deleted since it was read.");
                if (!ChangeCounters.Same(lineRow.GetBytes("ChangeCtr"), line.ChangeCtr))
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {document.EventId} was changed since it was read.");
            }
        }
    }

    internal sealed class SaleOrderService : SaleDocumentService<ISaleOrder, SaleOrderObject>, ISaleOrderServiceLocalTax
    {
        public SaleOrderService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "SaleOrder";

        protected override string ObjectName => "sale order";

        public ISaleOrderLine GetNewLine() => new SaleEventServiceLineObject();

        public ISaleOrderItemLine GetNewItemLine() => new SaleEventItemLineObject();

        public ISaleOrderProfessionalLine GetNewProfessionalLine() => new SaleEventProfessionalLineObject();

        public ISaleOrderMiscellaneousLine GetNewMiscellaneousLine() => new SaleEventMiscellaneousLineObject();

        public ISaleOrderTimeBillingLine GetNewTimeBillingLine() => new SaleEventTimeBillingLineObject();

        public ISaleOrderFreightLine GetNewFreightLine() => new SaleEventFreightLine();

        public ISaleOrderHeaderLine GetNewHeaderLine() => new SaleEventHeaderLineObject();

        public ISaleOrderSubTotalLine GetNewSubTotalLine() => new SaleEventSubTotalLineObject();

        public void SetTaxLocally(ISaleOrder aggregate, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes)
            => SetTax((SaleOrderObject)aggregate, aggregate?.Lines.Cast<object>().ToList(), lineIndex, taxCode);

        public void SetTaxLocally(ISaleOrder aggregate, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes)
            => SetTaxInclusive((SaleOrderObject)aggregate, aggregate?.Lines.Cast<object>().ToList(), lineIndex, taxCode, taxInclusiveAmount);

        protected override SaleOrderObject Load(JObject row)
        {
            var order = base.Load(row);
            order.Status = (SaleOrderStatus)(row.GetInt("Status") ?? (int)SaleOrderStatus.Open);
            order.PaidToDate.Value = row.GetDecimal("AppliedAmount");
            order.PaidToDateForeign = row.GetDecimal("AppliedAmountForeign");
            return order;
        }

        protected override void WriteStatus(SaleOrderObject order, JObject row, bool isNew, bool isForeign)
        {
            row.Set("Status", isNew ? (int)SaleOrderStatus.Open : row.GetInt("Status") ?? (int)SaleOrderStatus.Open);
            foreach (var field in new[] { "AppliedAmount", "AllocatedAmount" })
            {
                row.Set(field, isNew ? 0m : row.GetDecimal(field));
                row.Set(field + "Foreign", isForeign ? (isNew ? 0m : row.GetDecimal(field + "Foreign")) : (decimal?)null);
            }
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (row.GetDecimal("AppliedAmount") != 0m || row.GetDecimal("AppliedAmountForeign") != 0m)
                errors.Add(ValidationCodes.RecordInUse, "PaidToDate", $"Sale order {row.GetString("Description")} has deposits paid and cannot be deleted.");
        }
    }

    internal sealed class SaleQuoteService : SaleDocumentService<ISaleQuote, SaleQuoteObject>, ISaleQuoteServiceLocalTax
    {
        public SaleQuoteService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "SaleQuote";

        protected override string ObjectName => "sale quote";

        public ISaleQuoteLine GetNewLine() => new SaleEventServiceLineObject();

        public ISaleQuoteItemLine GetNewItemLine() => new SaleEventItemLineObject();

        public ISaleQuoteProfessionalLine GetNewProfessionalLine() => new SaleEventProfessionalLineObject();

        public ISaleQuoteMiscellaneousLine GetNewMiscellaneousLine() => new SaleEventMiscellaneousLineObject();

        public ISaleQuoteTimeBillingLine GetNewTimeBillingLine() => new SaleEventTimeBillingLineObject();

        public ISaleQuoteFreightLine GetNewFreightLine() => new SaleEventFreightLine();

        public ISaleQuoteHeaderLine GetNewHeaderLine() => new SaleEventHeaderLineObject();

        public ISaleQuoteSubTotalLine GetNewSubTotalLine() => new SaleEventSubTotalLineObject();

        public void SetTaxLocally(ISaleQuote aggregate, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes)
            => SetTax((SaleQuoteObject)aggregate, aggregate?.Lines.Cast<object>().ToList(), lineIndex, taxCode);

        public void SetTaxLocally(ISaleQuote aggregate, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes)
            => SetTaxInclusive((SaleQuoteObject)aggregate, aggregate?.Lines.Cast<object>().ToList(), lineIndex, taxCode, taxInclusiveAmount);

        protected override SaleQuoteObject Load(JObject row)
        {
            var quote = base.Load(row);
            quote.Status = (SaleQuoteStatus)(row.GetInt("Status") ?? 0);
            return quote;
        }

        protected override void WriteStatus(SaleQuoteObject quote, JObject row, bool isNew, bool isForeign)
            => row.Set("Status", (int)quote.Status);
    }
}
