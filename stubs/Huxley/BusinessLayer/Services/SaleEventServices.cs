// Stand-in for Huxley's sale event (invoice) services: the sale event service (with the tax of a line worked out
// locally), the local tax service, the sale container service and the online payment settings container service. Rows read and written per sale:
//   BusinessEvent     {RecordId, Uid, ChangeCtr, LastModified, Type: 6, Description (the invoice number; a blank one gets
//                      the next 8-digit number, e.g. "00000002"), DateOccurred, CardId (the customer card), TermsId (a Term
//                      row of the sale's own), ReferenceForCard, Address (ship to), Comment, PromisedDate, Memo,
//                      DeliveryIntention (int, the DocumentAction), CachedAmount (the sum of the financial lines' tax
//                      exclusive amounts, freight included), CachedTaxAmount (the sum of their tax), AppliedAmount (paid to
//                      date), AllocatedAmount, CachedAmountForeign, CachedTaxAmountForeign, AppliedAmountForeign,
//                      AllocatedAmountForeign, ForeignCurrencyId, CurrencyExchangeRate, CategoryId, SalesPersonId,
//                      ReferralSourceId, ShippingMethodId, OnlinePaymentMethod (int, an OnlineOption), SourceSaleOrderId}
//                     A new sale's AppliedAmount and AllocatedAmount (and their foreign ones) are 0; a save keeps what the
//                     row holds (payments are applied by other services). The ...Foreign amounts are null for a local
//                     currency sale.
//   Term              {RecordId, PaymentType, NumberOfDaysForBalanceDue, NumberOfDaysForDiscount, DiscountForEarlyPayment,
//                      ChargeForLatePayment}
//   EventProperty     {RecordId, BusinessEventId, Name (an EventPropertyKeys name), ValueInt}: one per entry of the sale's
//                      Properties, CanApplySurcharge and CanApplyBPay included (booleans as 0/1; Layout as the
//                      InvoiceLayoutType number)
//   BusinessEventLine {RecordId, ChangeCtr, ParentId, Type (1 item, 2 service, 3 professional, 4 miscellaneous, 6 time
//                      billing, 7 header, 8 subtotal, 10 freight), LineNumber (1, 2, ... in order), Description, AccountId,
//                      JobId, IsCredit: true, Amount (tax exclusive; a subtotal's: the financial lines' since the last
//                      subtotal), AmountForeign, ItemId, LocationId, UnitAmount, UnitAmountForeign, UnitAmountInclusive,
//                      UnitAmountInclusiveForeign, ShipQuantity, DiscountPercent, Date, ActivityId, UnitCount (the units,
//                      items shipped or hours; ShipQuantity holds the same), UnitOfMeasure}; an item line without an
//                      account is posted to the item's income account (Item.IncomeAccountId)
//   TaxTransaction, TaxTransactionComponent: the tax of each financial line with a tax code, as EventRows.WriteTax writes
//                      it (a foreign currency sale's components also AmountForeign)
//   JournalTransaction {JournalType: 3 (sale), Description: memo, BusinessEventId}, JournalLine: each line's amount and its
//                      tax (to the tax code's collected account; the line's account when the code has none) credited, the
//                      total debited to the receivables account (the CompanyDefaultAccount row of the linked trade debtors
//                      account, AccountIndex 1); see EventRows.cs
//   InvoicePaymentSchedule {RecordId, BusinessEventId, InstallmentNumber, Description, PaymentType, ReceivableAmount,
//                      ReceivedAmount, DueDate, Status (0 pending, 1 part paid, 2 paid)}: one per instalment of the sale's
//                      payment schedule
//   EInvoiceEvent     {RecordId, BusinessEventId, DateOccurred, APPDevKey, StatusCode, ResponseCode, ResponseReason}: the
//                      e-invoice status reports recorded against the sale
// A save deletes the sale's old lines, tax rows, properties, schedule, e-invoice events and journal transactions and
// writes them anew (a line keeps its RecordId); a delete removes them, and the Term row, too. A Term row that other rows
// use as well (a card's terms, another event's) is left as it is: the sale gets a Term row of its own when saved. A sale with payments
// (AppliedAmount not 0) cannot be deleted. A sale made from a sale order sets the order's Status (SaleOrder row) to
// PairedOrderCompleted when first saved.
//   SaleOrder         {RecordId, CardId, TermsId, ForeignCurrencyId, CurrencyExchangeRate, Status} (read; see SaleOrderAndQuoteServices.cs)
//   OnlinePaymentSetting {RegistrationStatus, OipMerchantDefault, OipBpayMerchantDefault, OipSurchargeToggle} (one row,
//                      read; none: not registered)
// The tax of a line worked out locally is the line's amount times the tax code's rate (EventRows.TaxExclusive), or the
// tax part of a tax inclusive amount (EventRows.TaxPartOf); a foreign currency sale's local amounts are its foreign ones
// divided by the exchange rate, rounded to cents.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed partial class SaleEventService : BusinessObjectService<ISaleEvent, SaleEventObject>, ISaleEventServiceLocalTax
    {
        private const int SaleEventType = (int)BusinessEventOfType.Invoice;

        /// <summary>The event properties that hold booleans (stored as 0/1).</summary>
        private static readonly HashSet<string> BooleanProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            EventPropertyKeys.IsTaxInclusiveOnScreen, EventPropertyKeys.CanApplySurcharge, EventPropertyKeys.CanApplyBPay
        };

        public SaleEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "BusinessEvent";

        protected override string ObjectName => "sale";

        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == SaleEventType);

        /// <summary>A new sale dated today, in the receivables account, with the company file's defaults.</summary>
        public override ISaleEvent GetNewItem()
        {
            lock (Store.SyncRoot)
                return new SaleEventObject { DateOccurred = DateUtility.TodayForClient(), AccountId = ReceivablesAccountId() };
        }

        public ISaleEventLine GetNewLine() => new SaleEventServiceLineObject();

        public ISaleEventItemLine GetNewItemLine() => new SaleEventItemLineObject();

        public ISaleEventProfessionalLine GetNewProfessionalLine() => new SaleEventProfessionalLineObject();

        public ISaleEventMiscellaneousLine GetNewMiscellaneousLine() => new SaleEventMiscellaneousLineObject();

        public ISaleEventTimeBillingLine GetNewTimeBillingLine() => new SaleEventTimeBillingLineObject();

        public ISaleEventFreightLine GetNewFreightLine() => new SaleEventFreightLine();

        public ISaleEventHeaderLine GetNewHeaderLine() => new SaleEventHeaderLineObject();

        public ISaleEventSubTotalLine GetNewSubTotalLine() => new SaleEventSubTotalLineObject();

        public void SetTaxLocally(ISaleEvent aggregate, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes)
            => SetTax(LineAt(aggregate?.Lines, lineIndex), aggregate.IsForeignSale, taxCode);

        public void SetTaxLocally(ISaleEvent aggregate, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes)
            => SetTaxInclusive(LineAt(aggregate?.Lines, lineIndex), aggregate.IsForeignSale, aggregate.CurrencyExchangeRate, taxCode, taxInclusiveAmount);

        /// <summary>Sets the tax of the line from its tax exclusive amount (and, in a foreign currency, its foreign amount).</summary>
        internal static void SetTax(SaleEventFinancialLineObject line, bool isForeign, ITaxCode taxCode)
        {
            if (taxCode == null)
            {
                line.TaxTransaction = null;
                return;
            }
            var taxTransaction = EventRows.TaxExclusive(taxCode, true, line.Amount.Value);
            if (isForeign)
                SetForeignTax(taxTransaction, EventRows.TaxTotal(EventRows.TaxExclusive(taxCode, true, line.AmountForeign ?? 0m)));
            line.TaxTransaction = taxTransaction;
        }

        /// <summary>Sets the tax of the line and its amounts from a tax inclusive amount (in the foreign currency when isForeign).</summary>
        internal static void SetTaxInclusive(SaleEventFinancialLineObject line, bool isForeign, decimal? exchangeRate, ITaxCode taxCode, decimal taxInclusiveAmount)
        {
            if (!isForeign)
            {
                var tax = taxCode == null ? 0m : EventRows.TaxPartOf(taxCode, taxInclusiveAmount);
                line.Amount.Value = taxInclusiveAmount - tax;
                line.TaxTransaction = taxCode == null ? null : EventRows.TaxOf(taxCode, true, tax);
                return;
            }

            // A foreign currency sale's tax inclusive amount is in its currency.
            var rate = exchangeRate ?? 0m;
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
            var taxTransaction = EventRows.TaxOf(taxCode, true, taxLocal);
            SetForeignTax(taxTransaction, taxForeign);
            line.TaxTransaction = taxTransaction;
        }

        public int UpdateOnlinePaymentMethod(DateTime cutoffDate, int onlinePaymentMethod)
        {
            lock (Store.SyncRoot)
            {
                var sales = ObjectRows
                    .Where(r => r.GetInt("ForeignCurrencyId") == null && (r.GetDate("DateOccurred") ?? DateTime.MinValue).Date >= cutoffDate.Date)
                    .Where(r => r.GetDecimal("CachedAmount") + r.GetDecimal("CachedTaxAmount") - (r.GetDecimal("AppliedAmount") - r.GetDecimal("AllocatedAmount")) > 0m)
                    .Where(r => r.GetInt("OnlinePaymentMethod") != onlinePaymentMethod)
                    .ToList();
                foreach (var row in sales)
                {
                    row.Set("OnlinePaymentMethod", onlinePaymentMethod);
                    row.Set("ChangeCtr", ChangeCounters.Next());
                    row.Set("LastModified", DateTime.Now);
                }
                if (sales.Count > 0)
                    Store.Save();
                return sales.Count;
            }
        }

        protected override SaleEventObject Load(JObject row)
        {
            var sale = Identify(new SaleEventObject(), row);
            sale.EventId = row.GetString("Description");
            sale.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            sale.CardId = row.GetInt("CardId");
            sale.ReferenceForCard = row.GetString("ReferenceForCard");
            sale.Address = row.GetString("Address");
            sale.Comment = row.GetString("Comment");
            sale.PromisedDate = row.GetDate("PromisedDate");
            sale.Memo = row.GetString("Memo");
            sale.DocumentActionIntended = new DocumentActionNumber(row.GetInt("DeliveryIntention") ?? 0);
            sale.CategoryId = row.GetInt("CategoryId");
            sale.SalesPersonId = row.GetInt("SalesPersonId");
            sale.ReferralSourceId = row.GetInt("ReferralSourceId");
            sale.ShippingMethodId = row.GetInt("ShippingMethodId");
            sale.OnlinePaymentMethod = row.GetInt("OnlinePaymentMethod");
            sale.SourceSaleOrderId = row.GetInt("SourceSaleOrderId");
            sale.AccountId = ReceivablesAccountId();
            sale.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            sale.CurrencyExchangeRate = EventRows.NullableDecimal(row, "CurrencyExchangeRate");
            sale.ForeignCurrencyCode = CurrencyCode(sale.ForeignCurrencyId);
            sale.PaidToDate.Value = row.GetDecimal("AppliedAmount");
            sale.CachedAmount = row.GetDecimal("CachedAmount");
            sale.CachedTaxAmount = row.GetDecimal("CachedTaxAmount");
            sale.AppliedAmount = row.GetDecimal("AppliedAmount");
            sale.AllocatedAmount = row.GetDecimal("AllocatedAmount");
            sale.PaidToDateForeign = row.GetDecimal("AppliedAmountForeign");
            LoadTerms(sale.CreditTerms, row.GetInt("TermsId"));

            foreach (var propertyRow in Rows.Where(Store, "EventProperty", "BusinessEventId", sale.Id))
            {
                var name = propertyRow.GetString("Name");
                var value = propertyRow.GetInt("ValueInt");
                if (name != null)
                    sale.Properties[name] = new PropertyObject(BooleanProperties.Contains(name) ? (object)(value.GetValueOrDefault() != 0) : value);
            }

            foreach (var lineRow in Rows.Where(Store, "BusinessEventLine", "ParentId", sale.Id).OrderBy(r => r.GetInt("LineNumber") ?? int.MaxValue).ThenBy(r => r.GetInt("RecordId")))
                sale.Lines.Add(LoadLine(lineRow));

            foreach (var scheduleRow in Rows.Where(Store, "InvoicePaymentSchedule", "BusinessEventId", sale.Id).OrderBy(r => r.GetInt("InstallmentNumber")))
                sale.PaymentSchedules.Add(new InvoicePaymentSchedule
                {
                    InstallmentNumber = scheduleRow.GetInt("InstallmentNumber") ?? 0,
                    Description = scheduleRow.GetString("Description"),
                    Type = scheduleRow.GetInt("PaymentType") ?? 0,
                    ReceivableAmount = scheduleRow.GetDecimal("ReceivableAmount"),
                    ReceivedAmount = scheduleRow.GetDecimal("ReceivedAmount"),
                    DueDate = scheduleRow.GetDate("DueDate"),
                    ScheduleStatus = scheduleRow.GetInt("Status") is int status ? (PaymentScheduleStatus?)status : null
                });

            foreach (var eInvoiceRow in Rows.Where(Store, "EInvoiceEvent", "BusinessEventId", sale.Id).OrderBy(r => r.GetInt("RecordId")))
                sale.EInvoiceEvents.Add(new EInvoiceEvent
                {
                    DateOccurred = eInvoiceRow.GetDate("DateOccurred") ?? default(DateTime),
                    APPDevKey = eInvoiceRow.GetString("APPDevKey"),
                    StatusCode = eInvoiceRow.GetString("StatusCode"),
                    ResponseCode = eInvoiceRow.GetString("ResponseCode"),
                    ResponseReason = eInvoiceRow.GetString("ResponseReason")
                });
            return sale;
        }

        protected override void Validate(SaleEventObject sale, JObject existingRow, ValidationErrors errors)
        {
            if (existingRow != null)
                CheckLineVersions(sale);

            if (sale.CardId == null)
                errors.Add(ValidationCodes.ValueRequired, nameof(ISaleEvent.CardId), "The customer is required.");
            else if (Rows.ById(Store, "Card", sale.CardId) is JObject card)
            {
                if (card.GetInt("CardType") != (int)API.Enums.CardType.Customer)
                    errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleEvent.CardId), $"Card {sale.CardId} is not a customer.");
            }
            else
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ISaleEvent.CardId), $"There is no card {sale.CardId}.");
            if (existingRow != null && existingRow.GetInt("CardId") != null && existingRow.GetInt("CardId") != sale.CardId)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleEvent.CardId), "The customer of a sale cannot change.");

            if (sale.DateOccurred == default(DateTime))
                errors.Add(ValidationCodes.ValueRequired, nameof(ISaleEvent.DateOccurred), "The date is required.");

            var number = sale.EventId?.Trim();
            if (!string.IsNullOrEmpty(number)
                && ObjectRows.Any(r => r.GetInt("RecordId") != sale.Id && string.Equals(r.GetString("Description"), number, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ISaleEvent.EventId), $"Another sale has the number {number}.");

            CheckReference("Category", sale.CategoryId, nameof(ISaleEvent.CategoryId), errors);
            CheckReference("Card", sale.SalesPersonId, nameof(ISaleEvent.SalesPersonId), errors);
            CheckReference("ReferralSource", sale.ReferralSourceId, nameof(ISaleEvent.ReferralSourceId), errors);
            CheckReference("ShippingMethod", sale.ShippingMethodId, nameof(ISaleEvent.ShippingMethodId), errors);
            CheckReference("SaleOrder", sale.SourceSaleOrderId, "SourceSaleOrderId", errors);

            if (sale.ForeignCurrencyId != null)
            {
                if (Rows.ById(Store, "Currency", sale.ForeignCurrencyId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(ISaleEvent.ForeignCurrencyId), $"There is no currency {sale.ForeignCurrencyId}.");
                else if (sale.CurrencyExchangeRate == null || sale.CurrencyExchangeRate <= 0m)
                    errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleEvent.CurrencyExchangeRate), "A foreign currency sale needs a positive exchange rate.");
            }

            if (!new[] { 0, 1, 2, 3, 4, 5 }.Contains(sale.CreditTerms.PaymentType.Value))
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICreditTerms.PaymentType), $"There is no payment type {sale.CreditTerms.PaymentType}.");
            if (sale.CreditTerms.NumberOfDaysForBalanceDue < 0 || sale.CreditTerms.NumberOfDaysForDiscount < 0)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICreditTerms.NumberOfDaysForBalanceDue), "A number of days cannot be negative.");

            if (ReceivablesAccountId() == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ISaleEvent.AccountId), "The company file has no linked receivables (trade debtors) account to post the sale to.");

            if (sale.Lines.Count(l => l is ISaleEventFreightLine) > 1)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleEvent.Lines), "A sale has one freight line at most.");
            foreach (var line in sale.Lines)
            {
                if (!(line is SaleEventLineObject))
                {
                    errors.Add(ValidationCodes.ValueOutOfRange, nameof(ISaleEvent.Lines), "A line was not made by the sale service.");
                    continue;
                }
                if (line is SaleEventFinancialLineObject financialLine)
                    ValidateLine(financialLine, errors);
            }
        }

        protected override void Write(SaleEventObject sale, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            var oldCardId = row.GetInt("CardId");
            if (string.IsNullOrWhiteSpace(sale.EventId))
                sale.EventId = EventRows.NextNumber(ObjectRows.Where(r => r.GetInt("RecordId") != id).Select(r => r.GetString("Description")), string.Empty, 8);
            sale.AccountId = ReceivablesAccountId();

            var isForeign = sale.ForeignCurrencyId != null;
            var financialLines = sale.FinancialLines.ToList();
            var amount = financialLines.Sum(l => l.Amount.Value);
            var tax = financialLines.Sum(l => EventRows.TaxTotal(l.TaxTransaction));

            row.Set("Type", SaleEventType);
            row.Set("Description", sale.EventId.Trim());
            row.Set("DateOccurred", sale.DateOccurred);
            row.Set("CardId", sale.CardId);
            row.Set("ReferenceForCard", sale.ReferenceForCard);
            row.Set("Address", sale.Address);
            row.Set("Comment", sale.Comment);
            row.Set("PromisedDate", sale.PromisedDate);
            row.Set("Memo", sale.Memo);
            row.Set("DeliveryIntention", (int)sale.DocumentActionIntended);
            row.Set("CachedAmount", amount);
            row.Set("CachedTaxAmount", tax);
            row.Set("CachedAmountForeign", isForeign ? financialLines.Sum(l => l.AmountForeign ?? 0m) : (decimal?)null);
            row.Set("CachedTaxAmountForeign", isForeign ? financialLines.Sum(l => ForeignTaxOf(l.TaxTransaction)) : (decimal?)null);
            foreach (var field in new[] { "AppliedAmount", "AllocatedAmount" })
            {
                row.Set(field, isNew ? 0m : row.GetDecimal(field));
                row.Set(field + "Foreign", isForeign ? (isNew ? 0m : row.GetDecimal(field + "Foreign")) : (decimal?)null);
            }
            row.Set("ForeignCurrencyId", sale.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", isForeign ? sale.CurrencyExchangeRate : null);
            row.Set("CategoryId", sale.CategoryId);
            row.Set("SalesPersonId", sale.SalesPersonId);
            row.Set("ReferralSourceId", sale.ReferralSourceId);
            row.Set("ShippingMethodId", sale.ShippingMethodId);
            row.Set("OnlinePaymentMethod", sale.OnlinePaymentMethod);
            row.Set("SourceSaleOrderId", sale.SourceSaleOrderId);
            WriteTerms(sale.CreditTerms, row);

            Rows.DeleteWhere(Store, "EventProperty", "BusinessEventId", id);
            foreach (var property in sale.Properties)
            {
                var propertyRow = Rows.New(Store, "EventProperty", false);
                propertyRow.Set("BusinessEventId", id);
                propertyRow.Set("Name", property.Key);
                propertyRow.Set("ValueInt", PropertyValue(property.Value?.Value));
            }

            Rows.DeleteWhere(Store, "InvoicePaymentSchedule", "BusinessEventId", id);
            foreach (var schedule in sale.PaymentSchedules)
            {
                var scheduleRow = Rows.New(Store, "InvoicePaymentSchedule", false);
                scheduleRow.Set("BusinessEventId", id);
                scheduleRow.Set("InstallmentNumber", schedule.InstallmentNumber);
                scheduleRow.Set("Description", schedule.Description);
                scheduleRow.Set("PaymentType", schedule.Type.Value);
                scheduleRow.Set("ReceivableAmount", schedule.ReceivableAmount);
                scheduleRow.Set("ReceivedAmount", schedule.ReceivedAmount);
                scheduleRow.Set("DueDate", schedule.DueDate);
                scheduleRow.Set("Status", (schedule.ScheduleStatus ?? PaymentScheduleStatus.Pending).Value);
            }

            Rows.DeleteWhere(Store, "EInvoiceEvent", "BusinessEventId", id);
            foreach (var eInvoiceEvent in sale.EInvoiceEvents)
            {
                var eInvoiceRow = Rows.New(Store, "EInvoiceEvent", false);
                eInvoiceRow.Set("BusinessEventId", id);
                eInvoiceRow.Set("DateOccurred", eInvoiceEvent.DateOccurred);
                eInvoiceRow.Set("APPDevKey", eInvoiceEvent.APPDevKey);
                eInvoiceRow.Set("StatusCode", eInvoiceEvent.StatusCode);
                eInvoiceRow.Set("ResponseCode", eInvoiceEvent.ResponseCode);
                eInvoiceRow.Set("ResponseReason", eInvoiceEvent.ResponseReason);
            }

            var lines = sale.Lines.Cast<SaleEventLineObject>().ToList();
            var nextLineId = Math.Max(Store.NextId("BusinessEventLine"), lines.Select(l => l.Id + 1).DefaultIfEmpty(1).Max());
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);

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

                Store.Insert("BusinessEventLine", LineRow(line, id, ++lineNumber, isForeign));
                if (line is SaleEventFinancialLineObject taxedLine)
                    EventRows.WriteTax(Store, line.Id, taxedLine.TaxTransaction);
            }

            Post(sale, id, financialLines, amount + tax);

            if (isNew && sale.SourceSaleOrderId != null && Rows.ById(Store, "SaleOrder", sale.SourceSaleOrderId) is JObject order)
            {
                order.Set("Status", (int)SaleOrderStatus.PairedOrderCompleted);
                order.Set("ChangeCtr", ChangeCounters.Next());
            }
            if (oldCardId != sale.CardId)
                PaymentRows.RefreshCardBalance(Store, oldCardId);
            PaymentRows.RefreshCardBalance(Store, sale.CardId);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (row.GetDecimal("AppliedAmount") != 0m || row.GetDecimal("AppliedAmountForeign") != 0m)
                errors.Add(ValidationCodes.RecordInUse, "PaidToDate", $"Sale {row.GetString("Description")} has payments and cannot be deleted.");
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);
            Rows.DeleteWhere(Store, "EventProperty", "BusinessEventId", id);
            Rows.DeleteWhere(Store, "InvoicePaymentSchedule", "BusinessEventId", id);
            Rows.DeleteWhere(Store, "EInvoiceEvent", "BusinessEventId", id);
            if (Rows.ById(Store, "Term", row.GetInt("TermsId")) is JObject terms && !IsTermUsedElsewhere(terms.GetInt("RecordId").Value, row))
                Store.Delete("Term", terms);
            PaymentRows.RefreshCardBalance(Store, row.GetInt("CardId"), id);
        }

        /// <summary>Record id of the linked receivables (trade debtors) account; null when the company file has none.</summary>
        internal int? ReceivablesAccountId()
            => Store.Rows("CompanyDefaultAccount").FirstOrDefault(r => r.GetInt("AccountIndex") == (int)DefaultAccountSettingType.AccountsReceivable)?.GetInt("AccountRecordId");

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

        internal static SaleEventFinancialLineObject LineAt<TLine>(IList<TLine> lines, int lineIndex)
        {
            if (lines == null)
                throw new ArgumentNullException("aggregate");
            if (lineIndex < 0 || lineIndex >= lines.Count)
                throw new ArgumentOutOfRangeException(nameof(lineIndex), lineIndex, "The sale has no such line.");
            return lines[lineIndex] as SaleEventFinancialLineObject
                   ?? throw new ArgumentException("The line has no amount to work out tax on, or was not made by the sale service.", nameof(lineIndex));
        }

        internal static void SetForeignTax(TaxTransactionObject taxTransaction, decimal taxForeign)
        {
            foreach (var component in taxTransaction.Component.OfType<TaxTransactionComponentObject>())
                component.AmountForeign = component.Amount.Value < 0m ? -Math.Abs(taxForeign) : taxForeign;
        }

        internal static decimal ForeignTaxOf(ITaxTransaction taxTransaction) => taxTransaction?.Component.Sum(c => c.AmountForeign ?? 0m) ?? 0m;

        internal static int? PropertyValue(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool flag:
                    return flag ? 1 : 0;
                case Enum code:
                    return Convert.ToInt32(code);
                default:
                    return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The line of a row; type is its kind (a SaleEventLineTypes number), the tax rows name it in taxLineField.</summary>
        internal SaleEventLineObject LoadLine(JObject lineRow, int? type = null, string taxLineField = "BusinessEventLineId")
        {
            type = type ?? lineRow.GetInt("Type") ?? 0;
            SaleEventLineObject line;
            switch (type)
            {
                case SaleEventLineTypes.Item:
                    line = new SaleEventItemLineObject
                    {
                        ItemId = lineRow.GetInt("ItemId"),
                        LocationId = lineRow.GetInt("LocationId"),
                        UnitCount = lineRow.GetDecimal("ShipQuantity"),
                        UnitOfMeasure = lineRow.GetString("UnitOfMeasure"),
                        PercentDiscount = lineRow.GetDecimal("DiscountPercent"),
                        UnitAmountForeign = EventRows.NullableDecimal(lineRow, "UnitAmountForeign"),
                        UnitAmountInclusive = EventRows.NullableDecimal(lineRow, "UnitAmountInclusive"),
                        UnitAmountInclusiveForeign = EventRows.NullableDecimal(lineRow, "UnitAmountInclusiveForeign")
                    };
                    ((SaleEventItemLineObject)line).UnitAmount.Value = lineRow.GetDecimal("UnitAmount");
                    break;
                case SaleEventLineTypes.Service:
                    line = new SaleEventServiceLineObject
                    {
                        UnitCount = EventRows.NullableDecimal(lineRow, "ShipQuantity"),
                        UnitOfMeasure = lineRow.GetString("UnitOfMeasure"),
                        UnitAmount = EventRows.NullableDecimal(lineRow, "UnitAmount"),
                        UnitAmountForeign = EventRows.NullableDecimal(lineRow, "UnitAmountForeign"),
                        UnitAmountInclusive = EventRows.NullableDecimal(lineRow, "UnitAmountInclusive"),
                        UnitAmountInclusiveForeign = EventRows.NullableDecimal(lineRow, "UnitAmountInclusiveForeign"),
                        PercentDiscount = EventRows.NullableDecimal(lineRow, "DiscountPercent")
                    };
                    break;
                case SaleEventLineTypes.Professional:
                    line = new SaleEventProfessionalLineObject();
                    break;
                case SaleEventLineTypes.Miscellaneous:
                    line = new SaleEventMiscellaneousLineObject();
                    break;
                case SaleEventLineTypes.TimeBilling:
                    line = new SaleEventTimeBillingLineObject
                    {
                        ActivityId = lineRow.GetInt("ActivityId"),
                        UnitCount = lineRow.GetDecimal("ShipQuantity"),
                        UnitAmountInclusive = EventRows.NullableDecimal(lineRow, "UnitAmountInclusive")
                    };
                    ((SaleEventTimeBillingLineObject)line).UnitAmount.Value = lineRow.GetDecimal("UnitAmount");
                    break;
                case SaleEventLineTypes.Header:
                    line = new SaleEventHeaderLineObject();
                    break;
                case SaleEventLineTypes.SubTotal:
                    line = new SaleEventSubTotalLineObject();
                    ((SaleEventSubTotalLineObject)line).Amount.Value = lineRow.GetDecimal("Amount");
                    break;
                case SaleEventLineTypes.Freight:
                    line = new SaleEventFreightLine();
                    break;
                default:
                    throw new HuxleyDataException(ExceptionCode.huxleyError_None,
                        $"Line {lineRow.GetInt("RecordId")} of sale {lineRow.GetInt("ParentId")} is of type {type}, which the sale service does not know.");
            }

            line.Id = lineRow.GetInt("RecordId") ?? 0;
            line.ChangeCtr = lineRow.GetBytes("ChangeCtr") ?? new byte[8];
            line.Description = lineRow.GetString("Description");
            line.Date = lineRow.GetDate("Date");
            if (line is SaleEventFinancialLineObject financialLine)
            {
                financialLine.Amount.Value = lineRow.GetDecimal("Amount");
                financialLine.AmountForeign = EventRows.NullableDecimal(lineRow, "AmountForeign");
                financialLine.AccountId = lineRow.GetInt("AccountId");
                financialLine.JobId = lineRow.GetInt("JobId");
                financialLine.TaxTransaction = EventRows.LoadTax(Store, line.Id, taxLineField);
            }
            return line;
        }

        internal static JObject LineRow(SaleEventLineObject line, int saleId, int lineNumber, bool isForeign)
        {
            var lineRow = new JObject { ["RecordId"] = line.Id };
            lineRow.Set("ChangeCtr", line.ChangeCtr);
            lineRow.Set("ParentId", saleId);
            lineRow.Set("Type", line.LineType);
            lineRow.Set("LineNumber", lineNumber);
            lineRow.Set("Description", line.Description);
            lineRow.Set("IsCredit", true);
            lineRow.Set("Date", line.Date);
            switch (line)
            {
                case SaleEventSubTotalLineObject subTotalLine:
                    lineRow.Set("Amount", subTotalLine.Amount.Value);
                    break;
                case SaleEventFinancialLineObject financialLine:
                    lineRow.Set("AccountId", financialLine.AccountId);
                    lineRow.Set("JobId", financialLine.JobId);
                    lineRow.Set("Amount", financialLine.Amount.Value);
                    lineRow.Set("AmountForeign", isForeign ? financialLine.AmountForeign : null);
                    lineRow.Set("ShipQuantity", financialLine.Quantity);
                    lineRow.Set("UnitCount", financialLine.Quantity);
                    break;
            }
            switch (line)
            {
                case SaleEventItemLineObject itemLine:
                    lineRow.Set("ItemId", itemLine.ItemId);
                    lineRow.Set("LocationId", itemLine.LocationId);
                    lineRow.Set("UnitOfMeasure", itemLine.UnitOfMeasure);
                    lineRow.Set("DiscountPercent", itemLine.PercentDiscount);
                    lineRow.Set("UnitAmount", itemLine.UnitAmount.Value);
                    lineRow.Set("UnitAmountForeign", isForeign ? itemLine.UnitAmountForeign : null);
                    lineRow.Set("UnitAmountInclusive", itemLine.UnitAmountInclusive);
                    lineRow.Set("UnitAmountInclusiveForeign", isForeign ? itemLine.UnitAmountInclusiveForeign : null);
                    break;
                case SaleEventServiceLineObject serviceLine:
                    lineRow.Set("UnitOfMeasure", serviceLine.UnitOfMeasure);
                    lineRow.Set("DiscountPercent", serviceLine.PercentDiscount);
                    lineRow.Set("UnitAmount", serviceLine.UnitAmount);
                    lineRow.Set("UnitAmountForeign", isForeign ? serviceLine.UnitAmountForeign : null);
                    lineRow.Set("UnitAmountInclusive", serviceLine.UnitAmountInclusive);
                    lineRow.Set("UnitAmountInclusiveForeign", isForeign ? serviceLine.UnitAmountInclusiveForeign : null);
                    break;
                case SaleEventTimeBillingLineObject timeBillingLine:
                    lineRow.Set("ActivityId", timeBillingLine.ActivityId);
                    lineRow.Set("UnitAmount", timeBillingLine.UnitAmount.Value);
                    lineRow.Set("UnitAmountInclusive", timeBillingLine.UnitAmountInclusive);
                    break;
            }
            return lineRow;
        }

        internal void ValidateLine(SaleEventFinancialLineObject line, ValidationErrors errors)
        {
            if (line.AccountId == null && line is SaleEventItemLineObject itemLine)
                line.AccountId = Rows.ById(Store, "Item", itemLine.ItemId)?.GetInt("IncomeAccountId");
            var lineTax = EventRows.TaxTotal(line.TaxTransaction);
            if (line.AccountId == null)
            {
                if (line.Amount.Value != 0m || lineTax != 0m)
                    errors.Add(ValidationCodes.ValueRequired, nameof(ISaleEventFinancialLine.AccountId),
                        line is ISaleEventFreightLine ? "The freight needs an account (the linked freight account)." : "Each line with an amount needs an account.");
            }
            else
            {
                var account = Rows.ById(Store, "Account", line.AccountId);
                if (account == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(ISaleEventFinancialLine.AccountId), $"There is no account {line.AccountId}.");
                else if (account.GetBool("IsHeader"))
                    errors.Add(ValidationCodes.HeaderAccountNotAllowed, nameof(ISaleEventFinancialLine.AccountId), "A header account cannot be used on a sale line.");
            }
            if (line.JobId != null && Rows.ById(Store, "Job", line.JobId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ISaleEventFinancialLine.JobId), $"There is no job {line.JobId}.");
            if (line.TaxTransaction?.TaxCodeId != null && Rows.ById(Store, "TaxCode", line.TaxTransaction.TaxCodeId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, "TaxCodeId", $"There is no tax code {line.TaxTransaction.TaxCodeId}.");
        }

        private void CheckReference(string entity, int? recordId, string propertyName, ValidationErrors errors)
        {
            if (recordId != null && Rows.ById(Store, entity, recordId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no {entity} {recordId}.");
        }

        private void CheckLineVersions(SaleEventObject sale)
        {
            foreach (var line in sale.Lines.Where(l => l.Id > 0))
            {
                var lineRow = Rows.ById(Store, "BusinessEventLine", line.Id);
                if (lineRow == null || lineRow.GetInt("ParentId") != sale.Id)
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of sale {sale.EventId} was deleted since it was read.");
                if (!ChangeCounters.Same(lineRow.GetBytes("ChangeCtr"), line.ChangeCtr))
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of sale {sale.EventId} was changed since it was read.");
            }
        }

        /// <summary>Writes the terms onto the sale's own Term row (TermsId), made when it has none or shares one.</summary>
        internal void WriteTerms(ICreditTerms terms, JObject saleRow)
        {
            var row = Rows.ById(Store, "Term", saleRow.GetInt("TermsId"));
            if (row == null || IsTermUsedElsewhere(row.GetInt("RecordId").Value, saleRow))
            {
                row = Rows.New(Store, "Term", false);
                saleRow.Set("TermsId", row.GetInt("RecordId"));
            }
            row.Set("PaymentType", terms.PaymentType.Value);
            row.Set("NumberOfDaysForBalanceDue", terms.NumberOfDaysForBalanceDue);
            row.Set("NumberOfDaysForDiscount", terms.NumberOfDaysForDiscount);
            row.Set("DiscountForEarlyPayment", terms.DiscountForEarlyPayment);
            row.Set("ChargeForLatePayment", terms.ChargeForLatePayment);
        }

        /// <summary>True when a row other than the sale's refers to the Term row (a card's selling or buying details, another
        /// event, a sale order or quote).</summary>
        internal bool IsTermUsedElsewhere(int termId, JObject saleRow)
            => new[] { "CustomerSellingDetail", "SupplierBuyingDetail", "BusinessEvent", "SaleOrder", "SaleQuote" }
                .Any(entity => Rows.Where(Store, entity, "TermsId", termId).Any(r => !ReferenceEquals(r, saleRow)));

        /// <summary>Posts the sale: each line's amount and tax credited, the total debited to the receivables account.</summary>
        private void Post(SaleEventObject sale, int saleId, IList<SaleEventFinancialLineObject> financialLines, decimal total)
        {
            if (financialLines.All(l => l.Amount.Value == 0m && EventRows.TaxTotal(l.TaxTransaction) == 0m))
                return;
            var transactionId = EventRows.NewJournalTransaction(Store, SourceJournalType.Sale, sale.DateOccurred, sale.Memo, saleId);
            foreach (var line in financialLines)
            {
                if (line.Amount.Value != 0m)
                    EventRows.AddJournalLine(Store, transactionId, line.AccountId, line.JobId, line.Amount.Value, true, line.Description);
                var lineTax = EventRows.TaxTotal(line.TaxTransaction);
                if (lineTax != 0m)
                {
                    var taxAccountId = EventRows.TaxAccountOf(Store, line.TaxTransaction.TaxCodeId ?? 0, true);
                    EventRows.AddJournalLine(Store, transactionId, taxAccountId ?? line.AccountId, line.JobId, lineTax, true, line.Description);
                }
            }
            if (total != 0m)
                EventRows.AddJournalLine(Store, transactionId, sale.AccountId, null, total, false, sale.Memo);
        }
    }

    /// <summary>The tax of an amount under a tax code, from the code's rate.</summary>
    internal sealed class TaxServiceLocal : ITaxServiceLocal
    {
        public TaxServiceLocal(CompanyFile companyFile)
        {
            if (companyFile == null)
                throw new ArgumentNullException(nameof(companyFile));
        }

        public ITaxTransaction CreateTaxTransaction(ITaxCode taxCode, DateTime date, decimal amount, bool isTaxExclusive = false,
            bool isTaxCollected = true, IDictionary<int, ITaxCode> taxCodes = null, bool isOriginalTaxInclusive = false)
        {
            if (taxCode == null)
                return new TaxTransactionObject(null, isTaxCollected);
            return isTaxExclusive && !isOriginalTaxInclusive
                ? EventRows.TaxExclusive(taxCode, isTaxCollected, amount)
                : EventRows.TaxOf(taxCode, isTaxCollected, EventRows.TaxPartOf(taxCode, amount));
        }
    }

    /// <summary>Saves sales through the sale event service, and prepares new ones (an invoice from a sale order).</summary>
    internal sealed class SaleContainerService : ISaleContainerService
    {
        private readonly CompanyFile _companyFile;
        private readonly SaleEventService _saleEventService;

        public SaleContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
            _saleEventService = new SaleEventService(companyFile);
        }

        public void ProcessContainer(SaleEventContainer container, out int savedSaleId, out Guid savedSaleUid, out string eventId, out byte[] changeCtr)
        {
            var sale = container?.SaleEvent ?? throw new ArgumentException("The container has no sale.", nameof(container));
            if (sale.IsNew)
                sale = _saleEventService.InsertItem(sale);
            else
                _saleEventService.UpdateItem(sale);
            var saved = _saleEventService.GetItemById(sale.Id);
            savedSaleId = saved.Id;
            savedSaleUid = saved.UID ?? Guid.Empty;
            eventId = saved.EventId;
            changeCtr = saved.ChangeCtr;
        }

        public CompositeObjectContainer<SaleEventContainer> GetCompositeObjectNewSaleEventContainer(ISaleEvent saleEvent, SaleEventResetParameters resetParameters)
        {
            var sale = saleEvent == null
                ? (SaleEventObject)_saleEventService.GetNewItem()
                : saleEvent as SaleEventObject ?? throw new ArgumentException("The sale was not made by the sale service.", nameof(saleEvent));
            if (!sale.IsNew)
                throw new ArgumentException("Only a new sale can be prepared.", nameof(saleEvent));

            if (resetParameters?.LoadingAction == SaleEventContainerLoadingAction.InvoiceFromSaleOrder)
            {
                var order = resetParameters.SaleOrder as SaleOrderObject
                            ?? throw new ArgumentException("An invoice from a sale order needs the order, as the sale order service reads it.", nameof(resetParameters));
                lock (_companyFile.Store.SyncRoot)
                {
                    sale.SourceSaleOrderId = order.Id;
                    sale.CardId = order.CardId;
                    sale.ForeignCurrencyId = order.ForeignCurrencyId;
                    sale.CurrencyExchangeRate = order.ForeignCurrencyId == null ? null : order.CurrencyExchangeRate;
                    sale.ForeignCurrencyCode = _saleEventService.CurrencyCode(order.ForeignCurrencyId);
                    _saleEventService.LoadTerms(sale.CreditTerms, order.TermsId);
                }
            }
            return new CompositeObjectContainer<SaleEventContainer>(new SaleEventContainer { SaleEvent = sale });
        }
    }

    /// <summary>The company file's online invoice payment settings (its OnlinePaymentSetting row).</summary>
    internal sealed class OnlinePaymentSettingsContainerService : IOnlinePaymentSettingsContainerService
    {
        private readonly CompanyFile _companyFile;

        public OnlinePaymentSettingsContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public IOnlinePaymentSettingsContainer GetOnlinePaymentSettingsContainer()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("OnlinePaymentSetting").FirstOrDefault();
                if (row == null)
                    return new OnlinePaymentSettingsContainer { OnlinePaymentsRegistrationStatus = OnlinePaymentsRegistrationStatus.NotRegistered };
                return new OnlinePaymentSettingsContainer
                {
                    OnlinePaymentsRegistrationStatus = (OnlinePaymentsRegistrationStatus)(row.GetInt("RegistrationStatus") ?? 0),
                    OipMerchantDefault = row["OipMerchantDefault"] == null || row["OipMerchantDefault"].Type == JTokenType.Null ? (bool?)null : row.GetBool("OipMerchantDefault"),
                    OipBpayMerchantDefault = row.GetBool("OipBpayMerchantDefault"),
                    OipSurchargeToggle = (CustomerPaymentSurchargingRegistrationStatus)(row.GetInt("OipSurchargeToggle") ?? 0)
                };
            }
        }
    }
}
