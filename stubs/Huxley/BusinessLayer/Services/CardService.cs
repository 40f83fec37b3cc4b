// Stand-in for Huxley's card service. Rows written per card (field names as the adapter's query helpers read them):
//   Card                  {RecordId, Uid, ChangeCtr, CardType (15 customer, 16 supplier, 17 employee, 18 personal),
//                          CardIdentifier, IsIndividual, Name (last name), Name2 (first name), CompanyName, IsVisible, Notes}
//   CardBalanceAndHistory {RecordId, CardId, CurrentBalance: 0}                  (one per card)
//   CardAddress           {RecordId, ChangeCtr, CardRecordId, AddressRecordId, AddressIndex} per address that is not empty
//   Address               {RecordId, ChangeCtr, Street, City, State, PostalCode, Country, Phone01..03, Fax, Email,
//                          WebAddress, ContactName, Salutation}
//   CustomerSellingDetail {RecordId, CustomerId, Abnnumber, Abnbranch, BillingRate, CreditLimit, IsOnHold, Memo, VolumeDiscount,
//                          UseCustomerTaxCode, InvoiceLayoutType, PrintedForm, TaxIdNumber, TaxCodeId, FreightTaxCodeId,
//                          InvoiceDelivery, IncomeAccountId, CommentId, ShippingMethodId, SalesPersonId (an employee's Card.RecordId),
//                          TermsId}
//   SupplierBuyingDetail  {RecordId, SupplierId, Abnnumber, Abnbranch, BillingRate, CreditLimit, VolumeDiscount, UseSupplierTaxCode,
//                          Memo, PurchaseLayoutType, PrintedForm, TaxIdNumber, TaxCodeId, FreightTaxCodeId, CostPerHour,
//                          IsReportable and TaxablePaymentsReporting (both the same), PurchaseDelivery, ExpenseAccountId, CommentId,
//                          ShippingMethodId, TermsId}
//   Term                  {RecordId, PaymentType, NumberOfDaysForBalanceDue, NumberOfDaysForDiscount, DiscountForEarlyPayment,
//                          ChargeForLatePayment}                                (one per selling or buying detail row)
//   PaymentDetail         {RecordId, ChangeCtr, PaymentMethodId, CardNumber, NameOnCard, Notes, BankingDetailId}
//                          (a customer's payment details or a supplier's refund details, by Card.PaymentDetailsId;
//                          a supplier's only once they name a payment method)
//   BankingDetail         {RecordId, ChangeCtr, AccountName, AccountNumber, BankNumber, Detail1, Detail2, Detail3}
//   SupplierPaymentDetail {RecordId, SupplierId, BankingDetailsId}              (the bank account a supplier is paid to)
//   EmployeePayrollDetail {RecordId, EmployeeId, PaymentMethod (0 cash, 1 cheque, 2 electronic)} (made once for a new employee)
//   EmployeePayAllocation {RecordId, EmployeeId, AllocationIndex (1 to 3), AllocationType, AllocationAmount, BankingDetailId}
//                          per bank account an electronic pay goes to; an allocation other than the last of several is more than 0
//   CardCustomListValue   {RecordId, CardRecordId, CustomListValueId}             per custom list value chosen for the card
//   CardImage             {RecordId, ChangeCtr, CardId, ImageBinary (the picture's bytes in its own format, base64)}
//                          (the card's photo; SetCardImage saves it, RemoveCardImage deletes it)
// Fields of those rows that the card object does not hold (price level, income account, ...) are kept as they are.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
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

        public IEmployeePayAllocation GetNewEmployeePayAllocation() => new EmployeePayAllocationObject();

        public IPersonal GetNewPersonal() => new PersonalObject();

        public ICardImage GetCardImage(int cardId)
        {
            lock (Store.SyncRoot)
            {
                var bytes = Rows.Where(Store, "CardImage", "CardId", cardId).FirstOrDefault()?.GetBytes("ImageBinary");
                if (bytes == null)
                    return null;
                using (var stream = new MemoryStream(bytes))
                    return new CardImageObject(cardId) { Image = new Bitmap(System.Drawing.Image.FromStream(stream)) };
            }
        }

        public ICardImage GetNewCardImage(int cardId) => new CardImageObject(cardId);

        public void SetCardImage(ICardImage cardImage)
        {
            if (cardImage?.Image == null)
                throw new ArgumentException("The card image has no picture.", nameof(cardImage));
            lock (Store.SyncRoot)
            {
                if (FindRow(cardImage.CardId) == null)
                    throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no card {cardImage.CardId}.");
                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    var format = cardImage.Image.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : cardImage.Image.RawFormat;
                    cardImage.Image.Save(stream, format);
                    bytes = stream.ToArray();
                }
                var row = Rows.Where(Store, "CardImage", "CardId", cardImage.CardId).FirstOrDefault();
                if (row == null)
                {
                    row = Rows.New(Store, "CardImage");
                    row.Set("CardId", cardImage.CardId);
                }
                else
                {
                    row.Set("ChangeCtr", ChangeCounters.Next());
                }
                row.Set("ImageBinary", bytes);
                Store.Save();
            }
        }

        public void RemoveCardImage(ICardImage cardImage)
        {
            if (cardImage == null)
                throw new ArgumentNullException(nameof(cardImage));
            lock (Store.SyncRoot)
            {
                Rows.DeleteWhere(Store, "CardImage", "CardId", cardImage.CardId);
                Store.Save();
            }
        }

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
                    LoadPaymentDetails(customer.PaymentDetails, row);
                    break;
                case SupplierObject supplier:
                    LoadBuyingDetails(supplier.BuyingDetails, Rows.Where(Store, "SupplierBuyingDetail", "SupplierId", card.Id).FirstOrDefault());
                    LoadPaymentDetails(supplier.RefundDetails, row);
                    LoadBankDetails(supplier.PaymentDetails.BankDetails,
                        Rows.ById(Store, "BankingDetail", Rows.Where(Store, "SupplierPaymentDetail", "SupplierId", card.Id).FirstOrDefault()?.GetInt("BankingDetailsId")));
                    break;
                case EmployeeObject employee:
                    LoadPayment(employee);
                    break;
            }
            return card;
        }

        protected override void Validate(CardObject card, JObject existingRow, ValidationErrors errors)
        {
            if (card is EmployeeObject employee && employee.PaymentMethod == PayMethod.Electronic
                && employee.PayAllocations.Take(Math.Max(employee.PayAllocations.Count - 1, 1)).Any(a => a.Value.AllocationAmount <= 0))
                errors.Add(ValidationCodes.ValueNegativeOrZero, nameof(IEmployeePayAllocation.AllocationAmount), "A bank account's share of the pay is not more than 0.");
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
                    var selling = customer.SellingDetails;
                    CheckTaxCode(selling.TaxCodeId, "TaxCodeId", errors);
                    CheckTaxCode(selling.FreightTaxCodeId, "FreightTaxCodeId", errors);
                    CheckReference("Account", selling.IncomeAccountId, nameof(ICustomerSellingDetails.IncomeAccountId), errors);
                    CheckReference("Comment", selling.SaleCommentId, nameof(ICustomerSellingDetails.SaleCommentId), errors);
                    CheckReference("ShippingMethod", selling.ShippingMethodId, nameof(ICustomerSellingDetails.ShippingMethodId), errors);
                    CheckReference("PaymentMethod", customer.PaymentDetails.PaymentMethodId, nameof(IPaymentDetails.PaymentMethodId), errors);
                    if (selling.SalesPersonId != null && Rows.ById(Store, "Card", selling.SalesPersonId)?.GetInt("CardType") != (int)CardType.Employee)
                        errors.Add(ValidationCodes.ReferenceNotFound, nameof(ICustomerSellingDetails.SalesPersonId), $"There is no employee {selling.SalesPersonId}.");
                    CheckTerms(selling.CreditTerms, errors);
                    break;
                case SupplierObject supplier:
                    var buying = supplier.BuyingDetails;
                    CheckTaxCode(buying.TaxCodeId, "TaxCodeId", errors);
                    CheckTaxCode(buying.FreightTaxCodeId, "FreightTaxCodeId", errors);
                    CheckReference("Account", buying.ExpenseAccountId, nameof(ISupplierBuyingDetails.ExpenseAccountId), errors);
                    CheckReference("Comment", buying.PurchaseCommentId, nameof(ISupplierBuyingDetails.PurchaseCommentId), errors);
                    CheckReference("ShippingMethod", buying.ShippingMethodId, nameof(ISupplierBuyingDetails.ShippingMethodId), errors);
                    CheckReference("PaymentMethod", supplier.RefundDetails.PaymentMethodId, nameof(IPaymentDetails.PaymentMethodId), errors);
                    CheckTerms(buying.CreditTerms, errors);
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
                    var sellingRow = DetailRow("CustomerSellingDetail", "CustomerId", id);
                    WriteSellingDetails(customer.SellingDetails, sellingRow);
                    WriteTerms(customer.SellingDetails.CreditTerms, sellingRow);
                    WritePaymentDetails(customer.PaymentDetails, row);
                    break;
                case SupplierObject supplier:
                    var buyingRow = DetailRow("SupplierBuyingDetail", "SupplierId", id);
                    WriteBuyingDetails(supplier.BuyingDetails, buyingRow);
                    WriteTerms(supplier.BuyingDetails.CreditTerms, buyingRow);
                    if (supplier.RefundDetails.PaymentMethodId != null)
                        WritePaymentDetails(supplier.RefundDetails, row);
                    var supplierPayment = DetailRow("SupplierPaymentDetail", "SupplierId", id);
                    supplierPayment.Set("BankingDetailsId", WriteBankDetails(supplier.PaymentDetails.BankDetails, supplierPayment.GetInt("BankingDetailsId")));
                    break;
                case EmployeeObject employee:
                    WritePayment(employee, id, DetailRow("EmployeePayrollDetail", "EmployeeId", id));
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
            Rows.DeleteWhere(Store, "CardImage", "CardId", id);
            foreach (var detail in Rows.Where(Store, "CustomerSellingDetail", "CustomerId", id).Concat(Rows.Where(Store, "SupplierBuyingDetail", "SupplierId", id)).ToList())
                DeleteById("Term", detail.GetInt("TermsId"));
            var paymentDetail = Rows.ById(Store, "PaymentDetail", row.GetInt("PaymentDetailsId"));
            if (paymentDetail != null)
            {
                DeleteById("BankingDetail", paymentDetail.GetInt("BankingDetailId"));
                Store.Delete("PaymentDetail", paymentDetail);
            }
            foreach (var supplierPayment in Rows.Where(Store, "SupplierPaymentDetail", "SupplierId", id).ToList())
            {
                DeleteById("BankingDetail", supplierPayment.GetInt("BankingDetailsId"));
                Store.Delete("SupplierPaymentDetail", supplierPayment);
            }
            Rows.DeleteWhere(Store, "CustomerSellingDetail", "CustomerId", id);
            Rows.DeleteWhere(Store, "SupplierBuyingDetail", "SupplierId", id);
            Rows.DeleteWhere(Store, "EmployeePayrollDetail", "EmployeeId", id);
            foreach (var allocation in Rows.Where(Store, "EmployeePayAllocation", "EmployeeId", id).ToList())
            {
                DeleteById("BankingDetail", allocation.GetInt("BankingDetailId"));
                Store.Delete("EmployeePayAllocation", allocation);
            }
        }

        private void CheckTaxCode(int taxCodeId, string propertyName, ValidationErrors errors)
        {
            if (taxCodeId != 0 && Rows.ById(Store, "TaxCode", taxCodeId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no tax code {taxCodeId}.");
        }

        private void CheckReference(string entity, int? recordId, string propertyName, ValidationErrors errors)
        {
            if (recordId != null && Rows.ById(Store, entity, recordId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no {entity} {recordId}.");
        }

        private static void CheckTerms(ICreditTerms terms, ValidationErrors errors)
        {
            if (terms.PaymentType.Value < 0 || terms.PaymentType.Value > 5)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICreditTerms.PaymentType), $"There is no payment type {terms.PaymentType}.");
            if (terms.NumberOfDaysForBalanceDue < 0 || terms.NumberOfDaysForDiscount < 0)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICreditTerms.NumberOfDaysForBalanceDue), "A number of days cannot be negative.");
            if (terms.DiscountForEarlyPayment < 0 || terms.DiscountForEarlyPayment > 100 || terms.ChargeForLatePayment < 0 || terms.ChargeForLatePayment > 100)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ICreditTerms.DiscountForEarlyPayment), "A discount or charge must be between 0 and 100 percent.");
        }

        private void DeleteById(string entity, int? recordId)
        {
            var row = Rows.ById(Store, entity, recordId);
            if (row != null)
                Store.Delete(entity, row);
        }

        private void LoadTerms(ICreditTerms terms, int? termsId)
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

        /// <summary>Writes the terms onto the Term row of the detail row (TermsId), made when there is none.</summary>
        private void WriteTerms(ICreditTerms terms, JObject detailRow)
        {
            var row = Rows.ById(Store, "Term", detailRow.GetInt("TermsId"));
            if (row == null)
            {
                row = Rows.New(Store, "Term", false);
                detailRow.Set("TermsId", row.GetInt("RecordId"));
            }
            row.Set("PaymentType", terms.PaymentType.Value);
            row.Set("NumberOfDaysForBalanceDue", terms.NumberOfDaysForBalanceDue);
            row.Set("NumberOfDaysForDiscount", terms.NumberOfDaysForDiscount);
            row.Set("DiscountForEarlyPayment", terms.DiscountForEarlyPayment);
            row.Set("ChargeForLatePayment", terms.ChargeForLatePayment);
        }

        private void LoadPaymentDetails(IPaymentDetails details, JObject cardRow)
        {
            var row = Rows.ById(Store, "PaymentDetail", cardRow.GetInt("PaymentDetailsId"));
            if (row == null)
                return;
            details.PaymentMethodId = row.GetInt("PaymentMethodId");
            details.Notes = row.GetString("Notes");
            var payment = (PaymentDetailsObject)details;
            payment.CardNumber = row.GetString("CardNumber");
            payment.CardName = row.GetString("NameOnCard");
            var bank = Rows.ById(Store, "BankingDetail", row.GetInt("BankingDetailId"));
            payment.BankNumber = bank?.GetString("BankNumber");
            payment.AccountNumber = bank?.GetString("AccountNumber");
            payment.AccountName = bank?.GetString("AccountName");
        }

        /// <summary>Writes the payment details onto the card's PaymentDetail row (Card.PaymentDetailsId) and its BankingDetail row.</summary>
        private void WritePaymentDetails(IPaymentDetails details, JObject cardRow)
        {
            var payment = (PaymentDetailsObject)details;
            var row = Rows.ById(Store, "PaymentDetail", cardRow.GetInt("PaymentDetailsId"));
            if (row == null)
            {
                row = Rows.New(Store, "PaymentDetail");
                cardRow.Set("PaymentDetailsId", row.GetInt("RecordId"));
            }
            else
            {
                row.Set("ChangeCtr", ChangeCounters.Next());
            }
            row.Set("PaymentMethodId", payment.PaymentMethodId);
            row.Set("CardNumber", payment.CardNumber);
            row.Set("NameOnCard", payment.CardName);
            row.Set("Notes", payment.Notes);
            var bank = new BankDetailsObject { BankNumber = payment.BankNumber, AccountNumber = payment.AccountNumber, AccountName = payment.AccountName };
            row.Set("BankingDetailId", WriteBankDetails(bank, row.GetInt("BankingDetailId"), keepDetails: true));
        }

        private void LoadPayment(EmployeeObject employee)
        {
            employee.PaymentMethod = new PayMethod(Rows.Where(Store, "EmployeePayrollDetail", "EmployeeId", employee.Id).FirstOrDefault()?.GetInt("PaymentMethod") ?? PayMethod.Cheque.Value);
            foreach (var allocationRow in Rows.Where(Store, "EmployeePayAllocation", "EmployeeId", employee.Id))
            {
                var allocation = new EmployeePayAllocationObject
                {
                    AllocationType = (AllocationType)(allocationRow.GetInt("AllocationType") ?? 0),
                    AllocationAmount = allocationRow.GetDecimal("AllocationAmount")
                };
                LoadBankDetails(allocation.BankingDetails, Rows.ById(Store, "BankingDetail", allocationRow.GetInt("BankingDetailId")));
                employee.PayAllocations[allocationRow.GetInt("AllocationIndex") ?? 1] = allocation;
            }
        }

        /// <summary>The employee's payment method, and the bank accounts of an electronic pay (none for another method).</summary>
        private void WritePayment(EmployeeObject employee, int id, JObject payrollRow)
        {
            payrollRow.Set("PaymentMethod", employee.PaymentMethod.Value);
            var kept = employee.PaymentMethod == PayMethod.Electronic ? employee.PayAllocations : new Dictionary<int, IEmployeePayAllocation>();
            foreach (var allocationRow in Rows.Where(Store, "EmployeePayAllocation", "EmployeeId", id).ToList())
            {
                if (!kept.ContainsKey(allocationRow.GetInt("AllocationIndex") ?? 0))
                {
                    DeleteById("BankingDetail", allocationRow.GetInt("BankingDetailId"));
                    Store.Delete("EmployeePayAllocation", allocationRow);
                }
            }

            foreach (var allocation in kept)
            {
                var allocationRow = Rows.Where(Store, "EmployeePayAllocation", "EmployeeId", id).FirstOrDefault(r => r.GetInt("AllocationIndex") == allocation.Key);
                if (allocationRow == null)
                {
                    allocationRow = Rows.New(Store, "EmployeePayAllocation", false);
                    allocationRow.Set("EmployeeId", id);
                    allocationRow.Set("AllocationIndex", allocation.Key);
                }
                allocationRow.Set("AllocationType", (int)allocation.Value.AllocationType);
                allocationRow.Set("AllocationAmount", allocation.Value.AllocationAmount);
                allocationRow.Set("BankingDetailId", WriteBankDetails(allocation.Value.BankingDetails, allocationRow.GetInt("BankingDetailId")));
            }
        }

        private static void LoadBankDetails(IBankDetails details, JObject row)
        {
            if (row == null)
                return;
            details.BankNumber = row.GetString("BankNumber");
            details.AccountNumber = row.GetString("AccountNumber");
            details.AccountName = row.GetString("AccountName");
            details.ABAAccountNumber = row.GetString("AbaaccountNumber");
            details.Detail1 = row.GetString("Detail1");
            details.Detail2 = row.GetString("Detail2");
            details.Detail3 = row.GetString("Detail3");
        }

        /// <summary>Writes the bank details onto the BankingDetail row with the record id (made when there is none); its record id.
        /// keepDetails leaves the row's statement details (Detail1 to 3, ABA number) as they are.</summary>
        private int WriteBankDetails(IBankDetails details, int? bankingDetailId, bool keepDetails = false)
        {
            var row = Rows.ById(Store, "BankingDetail", bankingDetailId);
            if (row == null)
                row = Rows.New(Store, "BankingDetail");
            else
                row.Set("ChangeCtr", ChangeCounters.Next());
            row.Set("BankNumber", details.BankNumber);
            row.Set("AccountNumber", details.AccountNumber);
            row.Set("AccountName", details.AccountName);
            if (!keepDetails)
            {
                row.Set("AbaaccountNumber", details.ABAAccountNumber);
                row.Set("Detail1", details.Detail1);
                row.Set("Detail2", details.Detail2);
                row.Set("Detail3", details.Detail3);
            }
            return row.GetInt("RecordId").Value;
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

        private void LoadSellingDetails(ICustomerSellingDetails details, JObject row)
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
            details.InvoiceDelivery = (DocumentAction)(row.GetInt("InvoiceDelivery") ?? (int)DocumentAction.Print);
            details.IncomeAccountId = row.GetInt("IncomeAccountId");
            details.SaleCommentId = row.GetInt("CommentId");
            details.ShippingMethodId = row.GetInt("ShippingMethodId");
            details.SalesPersonId = row.GetInt("SalesPersonId");
            LoadTerms(details.CreditTerms, row.GetInt("TermsId"));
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
            row.Set("InvoiceDelivery", (int)details.InvoiceDelivery);
            row.Set("IncomeAccountId", details.IncomeAccountId);
            row.Set("CommentId", details.SaleCommentId);
            row.Set("ShippingMethodId", details.ShippingMethodId);
            row.Set("SalesPersonId", details.SalesPersonId);
        }

        private void LoadBuyingDetails(ISupplierBuyingDetails details, JObject row)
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
            details.TaxablePaymentsReporting = row["TaxablePaymentsReporting"] != null ? row.GetBool("TaxablePaymentsReporting") : row.GetBool("IsReportable");
            details.PurchaseDelivery = (DocumentAction)(row.GetInt("PurchaseDelivery") ?? (int)DocumentAction.Print);
            details.CostPerHour.Value = row.GetDecimal("CostPerHour");
            details.ExpenseAccountId = row.GetInt("ExpenseAccountId");
            details.PurchaseCommentId = row.GetInt("CommentId");
            details.ShippingMethodId = row.GetInt("ShippingMethodId");
            LoadTerms(details.CreditTerms, row.GetInt("TermsId"));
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
            row.Set("CostPerHour", details.CostPerHour.Value);
            row.Set("IsReportable", details.TaxablePaymentsReporting);
            row.Set("TaxablePaymentsReporting", details.TaxablePaymentsReporting);
            row.Set("PurchaseDelivery", (int)details.PurchaseDelivery);
            row.Set("ExpenseAccountId", details.ExpenseAccountId);
            row.Set("CommentId", details.PurchaseCommentId);
            row.Set("ShippingMethodId", details.ShippingMethodId);
        }
    }
}
