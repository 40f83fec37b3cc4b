// Stand-in for Huxley's card service. Rows written per card (field names as the adapter's query helpers read them):
//   Card                  {RecordId, Uid, ChangeCtr, CardType (15 customer, 16 supplier, 17 employee, 18 personal),
//                          CardIdentifier, IsIndividual, Name (last name), Name2 (first name), CompanyName, IsVisible, Notes}
//   CardBalanceAndHistory {RecordId, CardId, CurrentBalance: 0}                  (one per card)
//   CardAddress           {RecordId, ChangeCtr, CardRecordId, AddressRecordId, AddressIndex} per address that is not empty
//   Address               {RecordId, ChangeCtr, Street, City, State, PostalCode, Country, Phone01..03, Fax, Email,
//                          WebAddress, ContactName, Salutation}
//   CustomerSellingDetail {RecordId, CustomerId, Abnnumber, Abnbranch, BillingRate, CreditLimit, IsOnHold, Memo, VolumeDiscount,
//                          UseCustomerTaxCode, InvoiceLayoutType, PrintedForm, TaxIdNumber, TaxCodeId, FreightTaxCodeId}
//   SupplierBuyingDetail  {RecordId, SupplierId, Abnnumber, Abnbranch, BillingRate, CreditLimit, VolumeDiscount, UseSupplierTaxCode,
//                          Memo, PurchaseLayoutType, PrintedForm, TaxIdNumber, TaxCodeId, FreightTaxCodeId, CostPerHour, IsReportable}
//   EmployeePayrollDetail {RecordId, EmployeeId}                                  (made once for a new employee)
//   CardCustomListValue   {RecordId, CardRecordId, CustomListValueId}             per custom list value chosen for the card
// Fields of those rows that the card object does not hold (price level, income account, ...) are kept as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;
using VALNEVIK.Huxley.API.Services.Entities;
using CardType = VALNEVIK.Huxley.API.Enums.CardType;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class CardService : BusinessObjectService<ICard, CardObject>, ICardService
    {
        private const int MaxIdentifierLength = 15;

        private static readonly (string Field, Func<IAddress, string> Get, Action<IAddress, string> Set)[] AddressFields =
        {
            ("Street", a => a.Street, (a, v) => a.Street = v),
            ("City", a => a.City, (a, v) => a.City = v),
            ("State", a => a.State, (a, v) => a.State = v),
            ("PostalCode", a => a.PostalCode, (a, v) => a.PostalCode = v),
            ("Country", a => a.Country, (a, v) => a.Country = v),
            ("Phone01", a => a.Phone01, (a, v) => a.Phone01 = v),
            ("Phone02", a => a.Phone02, (a, v) => a.Phone02 = v),
            ("Phone03", a => a.Phone03, (a, v) => a.Phone03 = v),
            ("Fax", a => a.Fax, (a, v) => a.Fax = v),
            ("Email", a => a.Email, (a, v) => a.Email = v),
            ("WebAddress", a => a.WebAddress, (a, v) => a.WebAddress = v),
            ("ContactName", a => a.ContactName, (a, v) => a.ContactName = v),
            ("Salutation", a => a.Salutation, (a, v) => a.Salutation = v),
        };

        public CardService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Card";

        protected override string ObjectName => "card";

        /// <summary>A card needs a kind: use GetNewCustomer, GetNewSupplier, GetNewEmployee or GetNewPersonal.</summary>
        public override ICard GetNewItem()
            => throw new NotSupportedException("A new card needs a card type: use GetNewCustomer, GetNewSupplier, GetNewEmployee or GetNewPersonal.");

        public ICustomer GetNewCustomer() => new CustomerObject();

        public ISupplier GetNewSupplier() => new SupplierObject();

        public IEmployee GetNewEmployee() => new EmployeeObject();

        public IPersonal GetNewPersonal() => new PersonalObject();

        protected override CardObject Load(JObject row)
        {
            var cardType = (CardType)(row.GetInt("CardType") ?? (int)CardType.Personal);
            var card = Identify(CardObject.Create(cardType), row);
            card.Identifier = row.GetString("CardIdentifier");
            card.IsIndividual = row.GetBool("IsIndividual");
            card.Name = row.GetString("Name");
            card.Name2 = row.GetString("Name2");
            card.CompanyName = row.GetString("CompanyName");
            card.IsVisible = row.GetBool("IsVisible", true);
            card.Notes = row.GetString("Notes");

            foreach (var cardAddress in Rows.Where(Store, "CardAddress", "CardRecordId", card.Id))
            {
                var index = cardAddress.GetInt("AddressIndex") ?? 0;
                var addressRow = Rows.ById(Store, "Address", cardAddress.GetInt("AddressRecordId"));
                var address = new AddressObject();
                if (addressRow != null)
                    foreach (var field in AddressFields)
                        field.Set(address, addressRow.GetString(field.Field));
                card.Addresses[index] = address;
            }

            foreach (var value in Rows.Where(Store, "CardCustomListValue", "CardRecordId", card.Id))
                if (value.GetInt("CustomListValueId") is int valueId)
                    card.CustomListValues.Add(valueId);

            switch (card)
            {
                case CustomerObject customer:
                    LoadSellingDetails(customer.SellingDetails, Rows.Where(Store, "CustomerSellingDetail", "CustomerId", card.Id).FirstOrDefault());
                    break;
                case SupplierObject supplier:
                    LoadBuyingDetails(supplier.BuyingDetails, Rows.Where(Store, "SupplierBuyingDetail", "SupplierId", card.Id).FirstOrDefault());
                    break;
            }
            return card;
        }

        protected override void Validate(CardObject card, JObject existingRow, ValidationErrors errors)
        {
            if (card.IsIndividual)
                errors.Required(card.Name, nameof(ICard.Name));
            else
                errors.Required(card.CompanyName, nameof(ICard.CompanyName));

            errors.Required(card.Identifier, nameof(ICard.Identifier));
            errors.MaxLength(card.Identifier, MaxIdentifierLength, nameof(ICard.Identifier));
            if (!string.IsNullOrWhiteSpace(card.Identifier)
                && Store.Rows("Card").Any(r => r.GetInt("RecordId") != card.Id && string.Equals(r.GetString("CardIdentifier"), card.Identifier, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ICard.Identifier), $"Another card has the id {card.Identifier}.");

            foreach (var valueId in card.CustomListValues.Where(v => Rows.ById(Store, "CustomListValue", v) == null))
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ICard.CustomListValues), $"There is no custom list value {valueId}.");

            switch (card)
            {
                case CustomerObject customer:
                    CheckTaxCode(customer.SellingDetails.TaxCodeId, "TaxCodeId", errors);
                    CheckTaxCode(customer.SellingDetails.FreightTaxCodeId, "FreightTaxCodeId", errors);
                    break;
                case SupplierObject supplier:
                    CheckTaxCode(supplier.BuyingDetails.TaxCodeId, "TaxCodeId", errors);
                    CheckTaxCode(supplier.BuyingDetails.FreightTaxCodeId, "FreightTaxCodeId", errors);
                    break;
            }
        }

        protected override void Write(CardObject card, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            row.Set("CardType", (int)card.CardType);
            row.Set("CardIdentifier", card.Identifier);
            row.Set("IsIndividual", card.IsIndividual);
            row.Set("Name", card.Name);
            row.Set("Name2", card.Name2);
            row.Set("CompanyName", card.CompanyName);
            row.Set("IsVisible", card.IsVisible);
            row.Set("Notes", card.Notes);

            WriteAddresses(card, id);
            WriteCustomListValues(card, id);

            if (!Rows.IsReferenced(Store, "CardBalanceAndHistory", "CardId", id))
            {
                var balance = Rows.New(Store, "CardBalanceAndHistory", false);
                balance.Set("CardId", id);
                balance.Set("CurrentBalance", 0m);
            }

            switch (card)
            {
                case CustomerObject customer:
                    WriteSellingDetails(customer.SellingDetails, DetailRow("CustomerSellingDetail", "CustomerId", id));
                    break;
                case SupplierObject supplier:
                    WriteBuyingDetails(supplier.BuyingDetails, DetailRow("SupplierBuyingDetail", "SupplierId", id));
                    break;
                case EmployeeObject _:
                    DetailRow("EmployeePayrollDetail", "EmployeeId", id);
                    break;
            }
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (Rows.IsReferenced(Store, "TaxCode", "LinkedCardId", row.GetInt("RecordId").Value))
                errors.Add(ValidationCodes.RecordInUse, nameof(ICard.Identifier), "The card is linked to a tax code.");
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            foreach (var cardAddress in Rows.Where(Store, "CardAddress", "CardRecordId", id).ToList())
            {
                var address = Rows.ById(Store, "Address", cardAddress.GetInt("AddressRecordId"));
                if (address != null)
                    Store.Delete("Address", address);
                Store.Delete("CardAddress", cardAddress);
            }
            Rows.DeleteWhere(Store, "CardBalanceAndHistory", "CardId", id);
            Rows.DeleteWhere(Store, "CardTagMapping", "CardRecordId", id);
            Rows.DeleteWhere(Store, "CardCustomFieldValue", "CardRecordId", id);
            Rows.DeleteWhere(Store, "CardCustomListValue", "CardRecordId", id);
            Rows.DeleteWhere(Store, "CustomerSellingDetail", "CustomerId", id);
            Rows.DeleteWhere(Store, "SupplierBuyingDetail", "SupplierId", id);
            Rows.DeleteWhere(Store, "EmployeePayrollDetail", "EmployeeId", id);
        }

        private void CheckTaxCode(int taxCodeId, string propertyName, ValidationErrors errors)
        {
            if (taxCodeId != 0 && Rows.ById(Store, "TaxCode", taxCodeId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no tax code {taxCodeId}.");
        }

        /// <summary>The card's row of the detail entity, made when there is none.</summary>
        private JObject DetailRow(string entity, string cardField, int cardId)
        {
            var row = Rows.Where(Store, entity, cardField, cardId).FirstOrDefault();
            if (row == null)
            {
                row = Rows.New(Store, entity, false);
                row.Set(cardField, cardId);
            }
            return row;
        }

        private void WriteAddresses(CardObject card, int cardId)
        {
            var existing = Rows.Where(Store, "CardAddress", "CardRecordId", cardId).ToList();
            foreach (var entry in card.Addresses)
            {
                var cardAddress = existing.FirstOrDefault(r => r.GetInt("AddressIndex") == entry.Key);
                if (cardAddress == null && AddressObject.IsEmpty(entry.Value))
                    continue;

                if (cardAddress == null)
                {
                    cardAddress = Rows.New(Store, "CardAddress");
                    cardAddress.Set("CardRecordId", cardId);
                    cardAddress.Set("AddressIndex", entry.Key);
                }
                else
                {
                    cardAddress.Set("ChangeCtr", ChangeCounters.Next());
                }

                var address = Rows.ById(Store, "Address", cardAddress.GetInt("AddressRecordId"));
                if (address == null)
                {
                    address = Rows.New(Store, "Address");
                    cardAddress.Set("AddressRecordId", address.GetInt("RecordId"));
                }
                else
                {
                    address.Set("ChangeCtr", ChangeCounters.Next());
                }

                foreach (var field in AddressFields)
                    address.Set(field.Field, field.Get(entry.Value));
            }
        }

        private void WriteCustomListValues(CardObject card, int cardId)
        {
            var chosen = new HashSet<int>(card.CustomListValues);
            foreach (var row in Rows.Where(Store, "CardCustomListValue", "CardRecordId", cardId).ToList())
            {
                if (!(row.GetInt("CustomListValueId") is int valueId) || !chosen.Remove(valueId))
                    Store.Delete("CardCustomListValue", row);
            }
            foreach (var valueId in chosen)
            {
                var row = Rows.New(Store, "CardCustomListValue", false);
                row.Set("CardRecordId", cardId);
                row.Set("CustomListValueId", valueId);
            }
        }

        private static void LoadSellingDetails(ICustomerSellingDetails details, JObject row)
        {
            if (row == null)
                return;
            details.TaxCodeId = row.GetInt("TaxCodeId") ?? 0;
            details.FreightTaxCodeId = row.GetInt("FreightTaxCodeId") ?? 0;
            details.ABN.Number = row.GetString("Abnnumber");
            details.ABN.Branch = row.GetString("Abnbranch");
            details.CreditLimit.Value = row.GetDecimal("CreditLimit");
            details.IsOnHold = row.GetBool("IsOnHold");
            details.VolumeDiscountRate = row.GetDecimal("VolumeDiscount");
            details.UseCustomerTaxCode = row.GetBool("UseCustomerTaxCode");
            details.Memo = row.GetString("Memo");
            details.InvoiceLayout = row.GetInt("InvoiceLayoutType") ?? 0;
            details.BillingRate.Value = row.GetDecimal("BillingRate");
            details.PrintedForm = row.GetString("PrintedForm");
            details.TaxIdNumber = row.GetString("TaxIdNumber");
        }

        private static void WriteSellingDetails(ICustomerSellingDetails details, JObject row)
        {
            row.Set("Abnnumber", details.ABN.Number);
            row.Set("Abnbranch", details.ABN.Branch);
            row.Set("BillingRate", details.BillingRate.Value);
            row.Set("CreditLimit", details.CreditLimit.Value);
            row.Set("IsOnHold", details.IsOnHold);
            row.Set("Memo", details.Memo);
            row.Set("VolumeDiscount", details.VolumeDiscountRate);
            row.Set("UseCustomerTaxCode", details.UseCustomerTaxCode);
            row.Set("InvoiceLayoutType", details.InvoiceLayout.Value);
            row.Set("PrintedForm", details.PrintedForm);
            row.Set("TaxIdNumber", details.TaxIdNumber);
            row.Set("TaxCodeId", details.TaxCodeId == 0 ? (int?)null : details.TaxCodeId);
            row.Set("FreightTaxCodeId", details.FreightTaxCodeId == 0 ? (int?)null : details.FreightTaxCodeId);
        }

        private static void LoadBuyingDetails(ISupplierBuyingDetails details, JObject row)
        {
            if (row == null)
                return;
            details.TaxCodeId = row.GetInt("TaxCodeId") ?? 0;
            details.FreightTaxCodeId = row.GetInt("FreightTaxCodeId") ?? 0;
            details.ABN.Number = row.GetString("Abnnumber");
            details.ABN.Branch = row.GetString("Abnbranch");
            details.CreditLimit.Value = row.GetDecimal("CreditLimit");
            details.VolumeDiscountRate = row.GetDecimal("VolumeDiscount");
            details.UseSupplierTaxCode = row.GetBool("UseSupplierTaxCode");
            details.Memo = row.GetString("Memo");
            details.PurchaseLayout = row.GetInt("PurchaseLayoutType") ?? 0;
            details.BillingRate.Value = row.GetDecimal("BillingRate");
            details.PrintedForm = row.GetString("PrintedForm");
            details.TaxIdNumber = row.GetString("TaxIdNumber");
        }

        private static void WriteBuyingDetails(ISupplierBuyingDetails details, JObject row)
        {
            row.Set("Abnnumber", details.ABN.Number);
            row.Set("Abnbranch", details.ABN.Branch);
            row.Set("BillingRate", details.BillingRate.Value);
            row.Set("CreditLimit", details.CreditLimit.Value);
            row.Set("VolumeDiscount", details.VolumeDiscountRate);
            row.Set("UseSupplierTaxCode", details.UseSupplierTaxCode);
            row.Set("Memo", details.Memo);
            row.Set("PurchaseLayoutType", details.PurchaseLayout.Value);
            row.Set("PrintedForm", details.PrintedForm);
            row.Set("TaxIdNumber", details.TaxIdNumber);
            row.Set("TaxCodeId", details.TaxCodeId == 0 ? (int?)null : details.TaxCodeId);
            row.Set("FreightTaxCodeId", details.FreightTaxCodeId == 0 ? (int?)null : details.FreightTaxCodeId);
            if (row["CostPerHour"] == null)
                row.Set("CostPerHour", 0m);
            if (row["IsReportable"] == null)
                row.Set("IsReportable", false);
        }
    }
}
