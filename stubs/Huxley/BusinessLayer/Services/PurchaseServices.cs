// Stand-in for Huxley's purchase services: the purchase event (bill) service and the purchase order service, each with
// the tax of a line worked out locally, and the purchase container service that saves a bill (one made from a purchase
// order too). Rows read and written:
//   BusinessEvent of a bill {RecordId, Uid, ChangeCtr, LastModified, Type: 7, Description (the purchase number; a blank
//                      one gets the next 8-digit number), DateOccurred, CardId (the supplier card), TermsId (a Term row of
//                      the bill's own), ReferenceForCard (the supplier's invoice number), Address, Comment, PromisedDate,
//                      Memo, DeliveryIntention, CachedAmount (the financial lines' tax exclusive amounts, freight included),
//                      CachedTaxAmount, AppliedAmount (paid to date: what is paid today when the bill is recorded, or what
//                      the order it is made from had paid), AllocatedAmount, the ...Foreign amounts (null for a local
//                      currency bill), ForeignCurrencyId, CurrencyExchangeRate, CategoryId, ShippingMethodId,
//                      TaxablePaymentsReporting, SourcePurchaseOrderId}
//   EventProperty     {RecordId, BusinessEventId, Name, ValueInt}: one per entry of the bill's Properties (booleans 0/1)
//   BusinessEventLine {RecordId, ChangeCtr, ParentId, Type (2 service, 13 item, 3 professional, 4 miscellaneous, 16 freight,
//                      7 header, 8 subtotal), LineNumber, Description, AccountId, JobId, IsCredit: false, Amount (tax
//                      exclusive; none on a header or subtotal), AmountForeign, ItemId, LocationId, UnitCount, UnitOfMeasure,
//                      UnitAmount, UnitAmountForeign, UnitAmountInclusive, UnitAmountInclusiveForeign, DiscountPercent,
//                      Date}; a line without an account: an item line is posted to the item's expense account
//                      (Transactable.BuyingDefaultExpenseAccountId)
//   TaxTransaction, TaxTransactionComponent: the tax paid of each financial line with a tax code (EventRows.WriteTax)
//   JournalTransaction {JournalType: 4 (purchase), BusinessEventId}, JournalLine: each line's amount and its tax (to the
//                      tax code's paid account; the line's account when the code has none) debited, the total credited to
//                      the payables account (the bill's AccountId: the linked liability tracking account); see EventRows.cs
//   PurchaseOrder     {RecordId, Uid, ChangeCtr, LastModified, Description (the order number), DateOccurred, CardId,
//                      TermsId, ReferenceForCard, Address, Comment, PromisedDate, Memo, DeliveryIntention, CachedAmount,
//                      CachedTaxAmount, AppliedAmount, AllocatedAmount (and their ...Foreign), ForeignCurrencyId,
//                      CurrencyExchangeRate, CategoryId, ShippingMethodId, TaxablePaymentsReporting, Status (1 open,
//                      2 closed: a bill was made from it; 4 a purchase quote, which the adapter only reads)}
//   PurchaseOrderProperty {RecordId, PurchaseOrderId, Name, ValueInt}
//   PurchaseOrderLine {RecordId, ChangeCtr, ParentPurchaseOrderId, Type (1 service, 5 item, 2 professional,
//                      3 miscellaneous, 11 freight, 8 header, 9 subtotal), LineNumber, Description, AccountId, JobId,
//                      Amount, AmountForeign, ItemId, LocationId, Quantity, UnitAmount, UnitAmountForeign,
//                      UnitAmountInclusive, UnitAmountInclusiveForeign, DiscountPercent, Date}, and TaxTransaction rows
//                      keyed by PurchaseOrderLineId; an order is not posted.
// A save deletes the purchase's old lines, tax rows and properties (a bill's journal transactions too) and writes them anew
// (a line keeps its RecordId); a delete removes them and the purchase's own Term row. A purchase with payments
// (AppliedAmount not 0) cannot be deleted. A bill made from an order closes the order when first saved.
// The tax of a line worked out locally is the line's amount times the tax code's rate, or the tax part of a tax inclusive
// amount; a foreign currency purchase's local amounts are its foreign ones divided by the exchange rate, rounded to cents.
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
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>The load, checks and rows that bills and purchase orders share; the tables are the subclass's.</summary>
    internal abstract class PurchaseServiceBase<T, TObject> : BusinessObjectService<T, TObject>, ITaxLocalOnlyService<T>
        where T : class
        where TObject : PurchaseObjectBase, T
    {
        private static readonly HashSet<string> BooleanProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { EventPropertyKeys.IsTaxInclusiveOnScreen };

        protected PurchaseServiceBase(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected abstract string LineEntity { get; }

        protected abstract string LineParentField { get; }

        protected abstract string PropertyEntity { get; }

        protected abstract string PropertyParentField { get; }

        /// <summary>The field of a TaxTransaction row that names the line.</summary>
        protected abstract string TaxLineField { get; }

        protected abstract string QuantityField { get; }

        /// <summary>The line type code of the kind of line in this table.</summary>
        protected abstract int LineType(PurchaseLineKind kind);

        public IPurchaseEventLine GetNewLine() => new PurchaseServiceLineObject();

        public IPurchaseEventItemLine GetNewItemLine() => new PurchaseItemLineObject();

        public IPurchaseEventProfessionalLine GetNewProfessionalLine() => new PurchaseProfessionalLineObject();

        public IPurchaseEventMiscellaneousLine GetNewMiscellaneousLine() => new PurchaseMiscellaneousLineObject();

        public IPurchaseEventFreightLine GetNewFreightLine() => new PurchaseFreightLineObject();

        public IPurchaseEventHeaderLine GetNewHeaderLine() => new PurchaseHeaderLineObject();

        public IPurchaseEventSubTotalLine GetNewSubTotalLine() => new PurchaseSubTotalLineObject();

        public void SetTaxLocally(T aggregate, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes)
        {
            var purchase = Own(aggregate);
            var line = LineAt(purchase, lineIndex);
            if (taxCode == null)
            {
                line.TaxTransaction = null;
                return;
            }
            var taxTransaction = EventRows.TaxExclusive(taxCode, false, line.Amount.Value);
            if (purchase.IsForeignPurchase)
                SetForeignTax(taxTransaction, EventRows.TaxTotal(EventRows.TaxExclusive(taxCode, false, line.AmountForeign ?? 0m)));
            line.TaxTransaction = taxTransaction;
        }

        public void SetTaxLocally(T aggregate, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes)
        {
            var purchase = Own(aggregate);
            var line = LineAt(purchase, lineIndex);
            if (!purchase.IsForeignPurchase)
            {
                var tax = taxCode == null ? 0m : EventRows.TaxPartOf(taxCode, taxInclusiveAmount);
                line.Amount.Value = taxInclusiveAmount - tax;
                line.TaxTransaction = taxCode == null ? null : EventRows.TaxOf(taxCode, false, tax);
                return;
            }

            // A foreign currency purchase's tax inclusive amount is in its currency.
            var rate = purchase.CurrencyExchangeRate ?? 0m;
            var localInclusive = rate > 0m ? EventRows.Round(taxInclusiveAmount / rate) : line.Amount.Value;
            var taxForeign = taxCode == null ? 0m : EventRows.TaxPartOf(taxCode, taxInclusiveAmount);
            var taxLocal = taxCode == null ? 0m : EventRows.TaxPartOf(taxCode, localInclusive);
            line.AmountForeign = taxInclusiveAmount - taxForeign;
            line.Amount.Value = localInclusive - taxLocal;
            if (taxCode == null)
            {
                line.TaxTransaction = null;
                return;
            }
            var taxTransaction = EventRows.TaxOf(taxCode, false, taxLocal);
            SetForeignTax(taxTransaction, taxForeign);
            line.TaxTransaction = taxTransaction;
        }

        /// <summary>The header members both tables share, and the purchase's properties and lines.</summary>
        protected TObject LoadPurchase(TObject purchase, JObject row)
        {
            Identify(purchase, row);
            purchase.EventId = row.GetString("Description");
            purchase.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            purchase.CardId = row.GetInt("CardId");
            purchase.ReferenceForCard = row.GetString("ReferenceForCard");
            purchase.Address = row.GetString("Address");
            purchase.Comment = row.GetString("Comment");
            purchase.PromisedDate = row.GetDate("PromisedDate");
            purchase.Memo = row.GetString("Memo");
            purchase.DocumentActionIntended = new DocumentActionNumber(row.GetInt("DeliveryIntention") ?? 0);
            purchase.CategoryId = row.GetInt("CategoryId");
            purchase.ShippingMethodId = row.GetInt("ShippingMethodId");
            purchase.TaxablePaymentsReporting = row["TaxablePaymentsReporting"] == null || row["TaxablePaymentsReporting"].Type == JTokenType.Null ? (bool?)null : row.GetBool("TaxablePaymentsReporting");
            purchase.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            purchase.CurrencyExchangeRate = EventRows.NullableDecimal(row, "CurrencyExchangeRate");
            purchase.ForeignCurrencyCode = CurrencyCode(purchase.ForeignCurrencyId);
            purchase.PaidToDate.Value = row.GetDecimal("AppliedAmount");
            purchase.PaidToDateForeign = row.GetDecimal("AppliedAmountForeign");
            LoadTerms(purchase.CreditTerms, row.GetInt("TermsId"));

            foreach (var propertyRow in Rows.Where(Store, PropertyEntity, PropertyParentField, purchase.Id))
            {
                var name = propertyRow.GetString("Name");
                var value = propertyRow.GetInt("ValueInt");
                if (name != null)
                    purchase.Properties[name] = new PropertyObject(BooleanProperties.Contains(name) ? (object)(value.GetValueOrDefault() != 0) : value);
            }
            return purchase;
        }

        protected IEnumerable<PurchaseLineObject> LoadLines(int purchaseId)
            => Rows.Where(Store, LineEntity, LineParentField, purchaseId)
                .OrderBy(r => r.GetInt("LineNumber") ?? int.MaxValue).ThenBy(r => r.GetInt("RecordId"))
                .Select(LoadLine).ToList();

        /// <summary>The checks both tables share: the supplier, the date, a unique number, the references and the lines.</summary>
        protected void ValidatePurchase(TObject purchase, JObject existingRow, ValidationErrors errors)
        {
            if (existingRow != null)
                CheckLineVersions(purchase);

            if (purchase.CardId == null)
                errors.Add(ValidationCodes.ValueRequired, "CardId", "The supplier is required.");
            else if (Rows.ById(Store, "Card", purchase.CardId) is JObject card)
            {
                if (card.GetInt("CardType") != (int)API.Enums.CardType.Supplier)
                    errors.Add(ValidationCodes.ValueOutOfRange, "CardId", $"Card {purchase.CardId} is not a supplier.");
            }
            else
                errors.Add(ValidationCodes.ReferenceNotFound, "CardId", $"There is no card {purchase.CardId}.");
            if (existingRow != null && existingRow.GetInt("CardId") != null && existingRow.GetInt("CardId") != purchase.CardId)
                errors.Add(ValidationCodes.ValueOutOfRange, "CardId", "The supplier of a purchase cannot change.");

            if (purchase.DateOccurred == default(DateTime))
                errors.Add(ValidationCodes.ValueRequired, "DateOccurred", "The date is required.");

            var number = purchase.EventId?.Trim();
            if (!string.IsNullOrEmpty(number)
                && ObjectRows.Any(r => r.GetInt("RecordId") != purchase.Id && string.Equals(r.GetString("Description"), number, StringComparison.OrdinalIgnoreCase)))
                errors.Add(API.ValidationCodes.DuplicateRecordSolelyBecauseOfUniqueNumber, "EventId", $"Another {ObjectName} has the number {number}.");
            errors.MaxLength(purchase.ReferenceForCard, 20, "ReferenceForCard");

            CheckReference("Category", purchase.CategoryId, "CategoryId", errors);
            CheckReference("ShippingMethod", purchase.ShippingMethodId, "ShippingMethodId", errors);
            if (purchase.ForeignCurrencyId != null)
            {
                if (Rows.ById(Store, "Currency", purchase.ForeignCurrencyId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, "ForeignCurrencyId", $"There is no currency {purchase.ForeignCurrencyId}.");
                else if (purchase.CurrencyExchangeRate == null || purchase.CurrencyExchangeRate <= 0m)
                    errors.Add(ValidationCodes.ValueOutOfRange, "CurrencyExchangeRate", "A foreign currency purchase needs a positive exchange rate.");
            }
            if (!new[] { 0, 1, 2, 3, 4, 5 }.Contains(purchase.CreditTerms.PaymentType.Value))
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICreditTerms.PaymentType), $"There is no payment type {purchase.CreditTerms.PaymentType}.");

            var lines = purchase.LineObjects;
            if (lines.Count(l => l is PurchaseFreightLineObject) > 1)
                errors.Add(ValidationCodes.ValueOutOfRange, "Lines", "A purchase has one freight line at most.");
            foreach (var line in lines.OfType<PurchaseFinancialLineObject>())
                ValidateLine(line, errors);
        }

        /// <summary>Writes the header fields both tables share, the purchase's properties, lines and their tax.</summary>
        protected void WritePurchase(TObject purchase, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            if (string.IsNullOrWhiteSpace(purchase.EventId))
                purchase.EventId = EventRows.NextNumber(ObjectRows.Where(r => r.GetInt("RecordId") != id).Select(r => r.GetString("Description")), string.Empty, 8);

            var isForeign = purchase.ForeignCurrencyId != null;
            var financialLines = purchase.FinancialLines.ToList();
            row.Set("Description", purchase.EventId.Trim());
            row.Set("DateOccurred", purchase.DateOccurred);
            row.Set("CardId", purchase.CardId);
            row.Set("ReferenceForCard", purchase.ReferenceForCard);
            row.Set("Address", purchase.Address);
            row.Set("Comment", purchase.Comment);
            row.Set("PromisedDate", purchase.PromisedDate);
            row.Set("Memo", purchase.Memo);
            row.Set("DeliveryIntention", (int)purchase.DocumentActionIntended);
            row.Set("CachedAmount", financialLines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", financialLines.Sum(l => EventRows.TaxTotal(l.TaxTransaction)));
            row.Set("CachedAmountForeign", isForeign ? financialLines.Sum(l => l.AmountForeign ?? 0m) : (decimal?)null);
            row.Set("CachedTaxAmountForeign", isForeign ? financialLines.Sum(l => ForeignTaxOf(l.TaxTransaction)) : (decimal?)null);
            row.Set("AppliedAmount", isNew ? purchase.PaidToDate.Value : row.GetDecimal("AppliedAmount"));
            row.Set("AllocatedAmount", isNew ? 0m : row.GetDecimal("AllocatedAmount"));
            row.Set("AppliedAmountForeign", isForeign ? (isNew ? purchase.PaidToDateForeign : row.GetDecimal("AppliedAmountForeign")) : (decimal?)null);
            row.Set("AllocatedAmountForeign", isForeign ? (isNew ? 0m : row.GetDecimal("AllocatedAmountForeign")) : (decimal?)null);
            row.Set("ForeignCurrencyId", purchase.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", isForeign ? purchase.CurrencyExchangeRate : null);
            row.Set("CategoryId", purchase.CategoryId);
            row.Set("ShippingMethodId", purchase.ShippingMethodId);
            row.Set("TaxablePaymentsReporting", purchase.TaxablePaymentsReporting);
            WriteTerms(purchase.CreditTerms, row);

            Rows.DeleteWhere(Store, PropertyEntity, PropertyParentField, id);
            foreach (var property in purchase.Properties)
            {
                var propertyRow = Rows.New(Store, PropertyEntity, false);
                propertyRow.Set(PropertyParentField, id);
                propertyRow.Set("Name", property.Key);
                propertyRow.Set("ValueInt", PropertyValue(property.Value?.Value));
            }

            var lines = purchase.LineObjects;
            var nextLineId = Math.Max(Store.NextId(LineEntity), lines.Select(l => l.Id + 1).DefaultIfEmpty(1).Max());
            DeleteLines(id);
            var lineNumber = 0;
            foreach (var line in lines)
            {
                if (line.Id == 0)
                    line.Id = nextLineId++;
                line.ChangeCtr = ChangeCounters.Next();
                Store.Insert(LineEntity, LineRow(line, id, ++lineNumber, isForeign));
                if (line is PurchaseFinancialLineObject taxedLine)
                    EventRows.WriteTax(Store, line.Id, taxedLine.TaxTransaction, TaxLineField);
            }
        }

        protected void DeletePurchaseRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            DeleteLines(id);
            Rows.DeleteWhere(Store, PropertyEntity, PropertyParentField, id);
            if (Rows.ById(Store, "Term", row.GetInt("TermsId")) is JObject terms && !IsTermUsedElsewhere(terms.GetInt("RecordId").Value, row))
                Store.Delete("Term", terms);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (row.GetDecimal("AppliedAmount") != 0m || row.GetDecimal("AppliedAmountForeign") != 0m)
                errors.Add(ValidationCodes.RecordInUse, "PaidToDate", $"The {ObjectName} {row.GetString("Description")} has payments and cannot be deleted.");
        }

        internal string CurrencyCode(int? currencyId)
        {
            var currency = Rows.ById(Store, "Currency", currencyId);
            return currency?.GetString("Code") ?? currency?.GetString("CurrencyCode");
        }

        internal void LoadTerms(ICreditTerms terms, int? termsId)
        {
            var row = Rows.ById(Store, "Term", termsId);
            if (row == null)
                return;
            terms.PaymentType = row.GetInt("PaymentType") ?? 0;
            terms.NumberOfDaysForBalanceDue = row.GetInt("NumberOfDaysForBalanceDue") ?? 0;
            terms.NumberOfDaysForDiscount = row.GetInt("NumberOfDaysForDiscount") ?? 0;
            terms.DiscountForEarlyPayment = (double)row.GetDecimal("DiscountForEarlyPayment");
            terms.ChargeForLatePayment = (double)row.GetDecimal("ChargeForLatePayment");
        }

        private static TObject Own(T aggregate)
            => aggregate as TObject ?? throw new ArgumentException("The purchase was not made by this service.", nameof(aggregate));

        private static PurchaseFinancialLineObject LineAt(TObject purchase, int lineIndex)
        {
            var lines = purchase.LineObjects;
            if (lineIndex < 0 || lineIndex >= lines.Count)
                throw new ArgumentOutOfRangeException(nameof(lineIndex), lineIndex, "The purchase has no such line.");
            return lines[lineIndex] as PurchaseFinancialLineObject
                   ?? throw new ArgumentException("The line has no amount to work out tax on.", nameof(lineIndex));
        }

        private static void SetForeignTax(TaxTransactionObject taxTransaction, decimal taxForeign)
        {
            foreach (var component in taxTransaction.Component.OfType<TaxTransactionComponentObject>())
                component.AmountForeign = taxForeign;
        }

        private static decimal ForeignTaxOf(ITaxTransaction taxTransaction) => taxTransaction?.Component.Sum(c => c.AmountForeign ?? 0m) ?? 0m;

        private static int? PropertyValue(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool flag:
                    return flag ? 1 : 0;
                default:
                    return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private PurchaseLineObject LoadLine(JObject lineRow)
        {
            var type = lineRow.GetInt("Type") ?? 0;
            var kind = Enum.GetValues(typeof(PurchaseLineKind)).Cast<PurchaseLineKind>().Where(k => LineType(k) == type).Cast<PurchaseLineKind?>().FirstOrDefault()
                       ?? throw new HuxleyDataException(ExceptionCode.huxleyError_None, $"Line {lineRow.GetInt("RecordId")} of {ObjectName} {lineRow.GetInt(LineParentField)} is of type {type}, which the {ObjectName} service does not know.");
            PurchaseLineObject line;
            switch (kind)
            {
                case PurchaseLineKind.Service:
                    line = new PurchaseServiceLineObject
                    {
                        UnitCount = EventRows.NullableDecimal(lineRow, QuantityField),
                        UnitOfMeasure = lineRow.GetString("UnitOfMeasure"),
                        UnitAmount = EventRows.NullableDecimal(lineRow, "UnitAmount"),
                        UnitAmountForeign = EventRows.NullableDecimal(lineRow, "UnitAmountForeign"),
                        UnitAmountInclusive = EventRows.NullableDecimal(lineRow, "UnitAmountInclusive"),
                        UnitAmountInclusiveForeign = EventRows.NullableDecimal(lineRow, "UnitAmountInclusiveForeign"),
                        PercentDiscount = EventRows.NullableDecimal(lineRow, "DiscountPercent")
                    };
                    break;
                case PurchaseLineKind.Item:
                    var itemLine = new PurchaseItemLineObject
                    {
                        ItemId = lineRow.GetInt("ItemId"),
                        LocationId = lineRow.GetInt("LocationId"),
                        UnitCount = lineRow.GetDecimal(QuantityField),
                        UnitOfMeasure = lineRow.GetString("UnitOfMeasure"),
                        PercentDiscount = lineRow.GetDecimal("DiscountPercent"),
                        UnitAmountForeign = EventRows.NullableDecimal(lineRow, "UnitAmountForeign"),
                        UnitAmountInclusive = EventRows.NullableDecimal(lineRow, "UnitAmountInclusive"),
                        UnitAmountInclusiveForeign = EventRows.NullableDecimal(lineRow, "UnitAmountInclusiveForeign")
                    };
                    itemLine.UnitAmount.Value = lineRow.GetDecimal("UnitAmount");
                    line = itemLine;
                    break;
                case PurchaseLineKind.Professional:
                    line = new PurchaseProfessionalLineObject();
                    break;
                case PurchaseLineKind.Miscellaneous:
                    line = new PurchaseMiscellaneousLineObject();
                    break;
                case PurchaseLineKind.Freight:
                    line = new PurchaseFreightLineObject();
                    break;
                case PurchaseLineKind.Header:
                    line = new PurchaseHeaderLineObject();
                    break;
                default:
                    line = new PurchaseSubTotalLineObject();
                    break;
            }

            line.Id = lineRow.GetInt("RecordId") ?? 0;
            line.ChangeCtr = lineRow.GetBytes("ChangeCtr") ?? new byte[8];
            line.Description = lineRow.GetString("Description");
            line.Date = lineRow.GetDate("Date");
            if (line is PurchaseFinancialLineObject financialLine)
            {
                financialLine.Amount.Value = lineRow.GetDecimal("Amount");
                financialLine.AmountForeign = EventRows.NullableDecimal(lineRow, "AmountForeign");
                financialLine.AccountId = lineRow.GetInt("AccountId");
                financialLine.JobId = lineRow.GetInt("JobId");
                financialLine.TaxTransaction = EventRows.LoadTax(Store, line.Id, TaxLineField);
            }
            return line;
        }

        private JObject LineRow(PurchaseLineObject line, int purchaseId, int lineNumber, bool isForeign)
        {
            var lineRow = new JObject { ["RecordId"] = line.Id };
            lineRow.Set("ChangeCtr", line.ChangeCtr);
            lineRow.Set(LineParentField, purchaseId);
            lineRow.Set("Type", LineType(line.Kind));
            lineRow.Set("LineNumber", lineNumber);
            lineRow.Set("Description", line.Description);
            lineRow.Set("Date", line.Date);
            if (line is PurchaseFinancialLineObject financialLine)
            {
                lineRow.Set("AccountId", financialLine.AccountId);
                lineRow.Set("JobId", financialLine.JobId);
                lineRow.Set("Amount", financialLine.Amount.Value);
                lineRow.Set("AmountForeign", isForeign ? financialLine.AmountForeign : null);
                lineRow.Set(QuantityField, financialLine.Quantity);
            }
            switch (line)
            {
                case PurchaseItemLineObject itemLine:
                    lineRow.Set("ItemId", itemLine.ItemId);
                    lineRow.Set("LocationId", itemLine.LocationId);
                    lineRow.Set("UnitOfMeasure", itemLine.UnitOfMeasure);
                    lineRow.Set("DiscountPercent", itemLine.PercentDiscount);
                    lineRow.Set("UnitAmount", itemLine.UnitAmount.Value);
                    lineRow.Set("UnitAmountForeign", isForeign ? itemLine.UnitAmountForeign : null);
                    lineRow.Set("UnitAmountInclusive", itemLine.UnitAmountInclusive);
                    lineRow.Set("UnitAmountInclusiveForeign", isForeign ? itemLine.UnitAmountInclusiveForeign : null);
                    break;
                case PurchaseServiceLineObject serviceLine:
                    lineRow.Set("UnitOfMeasure", serviceLine.UnitOfMeasure);
                    lineRow.Set("DiscountPercent", serviceLine.PercentDiscount);
                    lineRow.Set("UnitAmount", serviceLine.UnitAmount);
                    lineRow.Set("UnitAmountForeign", isForeign ? serviceLine.UnitAmountForeign : null);
                    lineRow.Set("UnitAmountInclusive", serviceLine.UnitAmountInclusive);
                    lineRow.Set("UnitAmountInclusiveForeign", isForeign ? serviceLine.UnitAmountInclusiveForeign : null);
                    break;
            }
            return lineRow;
        }

        private void DeleteLines(int purchaseId)
        {
            foreach (var lineRow in Rows.Where(Store, LineEntity, LineParentField, purchaseId).ToList())
            {
                foreach (var taxRow in Rows.Where(Store, "TaxTransaction", TaxLineField, lineRow.GetInt("RecordId").Value).ToList())
                {
                    Rows.DeleteWhere(Store, "TaxTransactionComponent", "TaxTransactionId", taxRow.GetInt("RecordId").Value);
                    Store.Delete("TaxTransaction", taxRow);
                }
                Store.Delete(LineEntity, lineRow);
            }
        }

        private void ValidateLine(PurchaseFinancialLineObject line, ValidationErrors errors)
        {
            if (line is PurchaseItemLineObject itemLine)
            {
                var item = Rows.ById(Store, "Transactable", itemLine.ItemId);
                if (item == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, "ItemId", $"There is no item {itemLine.ItemId}.");
                else if (line.AccountId == null)
                    line.AccountId = item.GetInt("BuyingDefaultExpenseAccountId");
                if (itemLine.LocationId != null && Rows.ById(Store, "Location", itemLine.LocationId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, "LocationId", $"There is no location {itemLine.LocationId}.");
            }
            var lineTax = EventRows.TaxTotal(line.TaxTransaction);
            if (line.AccountId == null)
            {
                if (line.Amount.Value != 0m || lineTax != 0m)
                    errors.Add(ValidationCodes.ValueRequired, "AccountId",
                        line is PurchaseFreightLineObject ? "The freight needs an account (the linked purchase freight account)." : "Each line with an amount needs an account.");
            }
            else
            {
                var account = Rows.ById(Store, "Account", line.AccountId);
                if (account == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, "AccountId", $"There is no account {line.AccountId}.");
                else if (account.GetBool("IsHeader"))
                    errors.Add(ValidationCodes.HeaderAccountNotAllowed, "AccountId", "A header account cannot be used on a purchase line.");
            }
            if (line.JobId != null && Rows.ById(Store, "Job", line.JobId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, "JobId", $"There is no job {line.JobId}.");
            if (line.TaxTransaction?.TaxCodeId != null && Rows.ById(Store, "TaxCode", line.TaxTransaction.TaxCodeId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, "TaxCodeId", $"There is no tax code {line.TaxTransaction.TaxCodeId}.");
        }

        private void CheckReference(string entity, int? recordId, string propertyName, ValidationErrors errors)
        {
            if (recordId != null && Rows.ById(Store, entity, recordId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no {entity} {recordId}.");
        }

        private void CheckLineVersions(TObject purchase)
        {
            foreach (var line in purchase.LineObjects.Where(l => l.Id > 0))
            {
                var lineRow = Rows.ById(Store, LineEntity, line.Id);
                if (lineRow == null || lineRow.GetInt(LineParentField) != purchase.Id)
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {purchase.EventId} was deleted since it was read.");
                if (!ChangeCounters.Same(lineRow.GetBytes("ChangeCtr"), line.ChangeCtr))
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {purchase.EventId} was changed since it was read.");
            }
        }

        /// <summary>Writes the terms onto the purchase's own Term row (TermsId), made when it has none or shares one.</summary>
        private void WriteTerms(ICreditTerms terms, JObject purchaseRow)
        {
            var row = Rows.ById(Store, "Term", purchaseRow.GetInt("TermsId"));
            if (row == null || IsTermUsedElsewhere(row.GetInt("RecordId").Value, purchaseRow))
            {
                row = Rows.New(Store, "Term", false);
                purchaseRow.Set("TermsId", row.GetInt("RecordId"));
            }
            row.Set("PaymentType", terms.PaymentType.Value);
            row.Set("NumberOfDaysForBalanceDue", terms.NumberOfDaysForBalanceDue);
            row.Set("NumberOfDaysForDiscount", terms.NumberOfDaysForDiscount);
            row.Set("DiscountForEarlyPayment", terms.DiscountForEarlyPayment);
            row.Set("ChargeForLatePayment", terms.ChargeForLatePayment);
        }

        private bool IsTermUsedElsewhere(int termId, JObject purchaseRow)
            => new[] { "CustomerSellingDetail", "SupplierBuyingDetail", "BusinessEvent", "SaleOrder", "PurchaseOrder" }
                .Any(entity => Rows.Where(Store, entity, "TermsId", termId).Any(r => !ReferenceEquals(r, purchaseRow)));
    }

    /// <summary>Bills: BusinessEvent rows of type 7, posted when saved.</summary>
    internal sealed class PurchaseEventService : PurchaseServiceBase<IPurchaseEvent, PurchaseEventObject>, IPurchaseEventServiceLocalTax, IIntPurchaseEventService
    {
        private const int BillType = (int)BusinessEventOfType.Bill;

        public PurchaseEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "BusinessEvent";

        protected override string ObjectName => "bill";

        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == BillType);

        protected override string LineEntity => "BusinessEventLine";

        protected override string LineParentField => "ParentId";

        protected override string PropertyEntity => "EventProperty";

        protected override string PropertyParentField => "BusinessEventId";

        protected override string TaxLineField => "BusinessEventLineId";

        protected override string QuantityField => "UnitCount";

        protected override int LineType(PurchaseLineKind kind) => new[] { 2, 13, 3, 4, 16, 7, 8 }[(int)kind];

        /// <summary>A new bill dated today, owed in the payables account.</summary>
        public override IPurchaseEvent GetNewItem()
        {
            lock (Store.SyncRoot)
                return new PurchaseEventObject { DateOccurred = DateUtility.TodayForClient(), AccountId = PayablesAccountId() };
        }

        protected override PurchaseEventObject Load(JObject row)
        {
            var bill = LoadPurchase(new PurchaseEventObject(), row);
            bill.SourcePurchaseOrderId = row.GetInt("SourcePurchaseOrderId");
            bill.AccountId = PayablesAccountId();
            foreach (var line in LoadLines(bill.Id))
                bill.Lines.Add(line);
            return bill;
        }

        protected override void Validate(PurchaseEventObject bill, JObject existingRow, ValidationErrors errors)
        {
            ValidatePurchase(bill, existingRow, errors);
            if (bill.SourcePurchaseOrderId != null && Rows.ById(Store, "PurchaseOrder", bill.SourcePurchaseOrderId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, "SourcePurchaseOrderId", $"There is no purchase order {bill.SourcePurchaseOrderId}.");
            if (bill.AccountId == null || Rows.ById(Store, "Account", bill.AccountId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, "AccountId", "The company file has no linked payables account to post the bill to.");
            var total = bill.FinancialLines.Sum(l => l.Amount.Value + EventRows.TaxTotal(l.TaxTransaction));
            if (existingRow == null && (bill.PaidToDate.Value < 0m || bill.PaidToDate.Value > Math.Max(total, 0m)))
                errors.Add(API.ValidationCodes.TotalPaidMustBeBetweenZeroAndTotal, "PaidToDate", "What is paid on a bill must be between zero and its total.");
        }

        protected override void Write(PurchaseEventObject bill, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            var oldCardId = row.GetInt("CardId");
            row.Set("Type", BillType);
            row.Set("SourcePurchaseOrderId", bill.SourcePurchaseOrderId);
            EventRows.DeleteJournalTransactions(Store, id);
            WritePurchase(bill, row, isNew);
            Post(bill, id);

            if (isNew && bill.SourcePurchaseOrderId != null && Rows.ById(Store, "PurchaseOrder", bill.SourcePurchaseOrderId) is JObject order)
            {
                order.Set("Status", (int)PurchaseOrderStatus.Closed);
                order.Set("ChangeCtr", ChangeCounters.Next());
            }
            if (oldCardId != bill.CardId)
                PaymentRows.RefreshCardBalance(Store, oldCardId);
            PaymentRows.RefreshCardBalance(Store, bill.CardId);
        }

        protected override void DeleteRows(JObject row)
        {
            EventRows.DeleteJournalTransactions(Store, row.GetInt("RecordId").Value);
            DeletePurchaseRows(row);
            PaymentRows.RefreshCardBalance(Store, row.GetInt("CardId"), row.GetInt("RecordId"));
        }

        /// <summary>Record id of the linked payables (liability tracking) account; null when the company file has none.</summary>
        internal int? PayablesAccountId()
            => Store.Rows("CompanyDefaultAccount").FirstOrDefault(r => r.GetInt("AccountIndex") == (int)DefaultAccountSettingType.LiabilityAccountTrackingID)?.GetInt("AccountRecordId");

        /// <summary>Posts the bill: each line's amount and tax debited, the total credited to the payables account.</summary>
        private void Post(PurchaseEventObject bill, int billId)
        {
            var financialLines = bill.FinancialLines.ToList();
            if (financialLines.All(l => l.Amount.Value == 0m && EventRows.TaxTotal(l.TaxTransaction) == 0m))
                return;
            var transactionId = EventRows.NewJournalTransaction(Store, SourceJournalType.Purchase, bill.DateOccurred, bill.Memo, billId);
            var total = 0m;
            foreach (var line in financialLines)
            {
                if (line.Amount.Value != 0m)
                    EventRows.AddJournalLine(Store, transactionId, line.AccountId, line.JobId, line.Amount.Value, false, line.Description);
                var lineTax = EventRows.TaxTotal(line.TaxTransaction);
                if (lineTax != 0m)
                    EventRows.AddJournalLine(Store, transactionId, EventRows.TaxAccountOf(Store, line.TaxTransaction.TaxCodeId ?? 0, false) ?? line.AccountId, line.JobId, lineTax, false, line.Description);
                total += line.Amount.Value + lineTax;
            }
            if (total != 0m)
                EventRows.AddJournalLine(Store, transactionId, bill.AccountId, null, total, true, bill.Memo);
        }
    }

    /// <summary>Purchase orders: PurchaseOrder rows, not posted.</summary>
    internal sealed class PurchaseOrderService : PurchaseServiceBase<IPurchaseOrder, PurchaseOrderObject>, IPurchaseOrderServiceLocalTax
    {
        public PurchaseOrderService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "PurchaseOrder";

        protected override string ObjectName => "purchase order";

        protected override string LineEntity => "PurchaseOrderLine";

        protected override string LineParentField => "ParentPurchaseOrderId";

        protected override string PropertyEntity => "PurchaseOrderProperty";

        protected override string PropertyParentField => "PurchaseOrderId";

        protected override string TaxLineField => "PurchaseOrderLineId";

        protected override string QuantityField => "Quantity";

        protected override int LineType(PurchaseLineKind kind)
            => (int)new[]
            {
                PurchaseOrderLineTypes.Basic, PurchaseOrderLineTypes.FobDelivered, PurchaseOrderLineTypes.RateBasedService,
                PurchaseOrderLineTypes.PurchaseAssistanceTimeExpense, PurchaseOrderLineTypes.Freight, PurchaseOrderLineTypes.Header,
                PurchaseOrderLineTypes.Subtotal
            }[(int)kind];

        public override IPurchaseOrder GetNewItem() => new PurchaseOrderObject { DateOccurred = DateUtility.TodayForClient() };

        IPurchaseOrderLine IPurchaseOrderService.GetNewLine() => new PurchaseServiceLineObject();

        IPurchaseOrderItemLine IPurchaseOrderService.GetNewItemLine() => new PurchaseItemLineObject();

        IPurchaseOrderProfessionalLine IPurchaseOrderService.GetNewProfessionalLine() => new PurchaseProfessionalLineObject();

        IPurchaseOrderMiscellaneousLine IPurchaseOrderService.GetNewMiscellaneousLine() => new PurchaseMiscellaneousLineObject();

        IPurchaseOrderFreightLine IPurchaseOrderService.GetNewFreightLine() => new PurchaseFreightLineObject();

        IPurchaseOrderHeaderLine IPurchaseOrderService.GetNewHeaderLine() => new PurchaseHeaderLineObject();

        IPurchaseOrderSubTotalLine IPurchaseOrderService.GetNewSubTotalLine() => new PurchaseSubTotalLineObject();

        protected override PurchaseOrderObject Load(JObject row)
        {
            var order = LoadPurchase(new PurchaseOrderObject(), row);
            order.Status = (PurchaseOrderStatus)(row.GetInt("Status") ?? (int)PurchaseOrderStatus.Open);
            foreach (var line in LoadLines(order.Id))
                order.Lines.Add(line);
            return order;
        }

        protected override void Validate(PurchaseOrderObject order, JObject existingRow, ValidationErrors errors)
        {
            ValidatePurchase(order, existingRow, errors);
        }

        protected override void Write(PurchaseOrderObject order, JObject row, bool isNew)
        {
            row.Set("Status", (int)order.Status);
            WritePurchase(order, row, isNew);
        }

        protected override void DeleteRows(JObject row) => DeletePurchaseRows(row);
    }

    /// <summary>Saves bills through the purchase event service, and prepares new ones (a bill from a purchase order).</summary>
    internal sealed class PurchaseContainerService : IPurchaseContainerService
    {
        private readonly CompanyFile _companyFile;
        private readonly PurchaseEventService _purchaseEventService;
        private readonly PurchaseOrderService _purchaseOrderService;

        public PurchaseContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
            _purchaseEventService = new PurchaseEventService(companyFile);
            _purchaseOrderService = new PurchaseOrderService(companyFile);
        }

        public void ProcessContainer(IPurchaseBillContainer container, bool warningsAsErrors, out int savedId, out Guid savedUid,
            out string eventId, out byte[] changeCtr, out IList<IValidationResult> warnings)
        {
            var bill = container?.PurchaseEvent as PurchaseEventObject ?? throw new ArgumentException("The container has no bill made by the purchase service.", nameof(container));
            if (bill.IsNew && container is PurchaseBillContainer billContainer)
            {
                // What is paid today is recorded as the bill's paid to date (an order's payments carry over to its bill).
                bill.PaidToDate.Value = billContainer.PaidToday;
                bill.PaidToDateForeign = billContainer.PaidTodayForeign ?? 0m;
            }
            if (bill.IsNew)
                bill = (PurchaseEventObject)_purchaseEventService.InsertItem(bill, warningsAsErrors);
            else
                _purchaseEventService.UpdateItem(bill, warningsAsErrors);
            var saved = _purchaseEventService.GetItemById(bill.Id);
            savedId = saved.Id;
            savedUid = saved.UID ?? Guid.Empty;
            eventId = saved.EventId;
            changeCtr = saved.ChangeCtr;
            warnings = new List<IValidationResult>();
        }

        public CompositeObjectContainer<PurchaseBillContainer> GetCompositeObjectNewPurchaseBillContainer(IPurchaseEvent purchaseEvent, PurchaseEventResetParameters resetParameters)
        {
            var bill = purchaseEvent == null
                ? (PurchaseEventObject)_purchaseEventService.GetNewItem()
                : purchaseEvent as PurchaseEventObject ?? throw new ArgumentException("The bill was not made by the purchase service.", nameof(purchaseEvent));
            if (!bill.IsNew)
                throw new ArgumentException("Only a new bill can be prepared.", nameof(purchaseEvent));

            var container = new PurchaseBillContainer { PurchaseEvent = bill };
            if (resetParameters?.PurchaseBillLoadAction == PurchaseBillLoadAction.ConvertedFromOrder)
            {
                var order = (PurchaseOrderObject)_purchaseOrderService.GetItemById(resetParameters.ReferenceId)
                            ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no purchase order {resetParameters.ReferenceId}.");
                lock (_companyFile.Store.SyncRoot)
                {
                    bill.SourcePurchaseOrderId = order.Id;
                    bill.CardId = order.CardId;
                    bill.ReferenceForCard = order.ReferenceForCard;
                    bill.ForeignCurrencyId = order.ForeignCurrencyId;
                    bill.CurrencyExchangeRate = order.CurrencyExchangeRate;
                    bill.ForeignCurrencyCode = order.ForeignCurrencyCode;
                    _purchaseEventService.LoadTerms(bill.CreditTerms, Rows.ById(_companyFile.Store, "PurchaseOrder", order.Id)?.GetInt("TermsId"));
                }
                container.ConvertedFromOrder = order;
            }
            return new CompositeObjectContainer<PurchaseBillContainer>(container);
        }
    }
}
