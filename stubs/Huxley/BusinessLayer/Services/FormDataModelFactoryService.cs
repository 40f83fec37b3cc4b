// Stand-in for the company file reads of Huxley's forms engine: its custom forms, the data of customer statements, of
// sales (invoices) and of purchases (bills and purchase orders) to print.
//   CustomForm    {RecordId, FormName, Description, FormCategory, FormSubCategory (the FormTemplateType it is based on)}
//   Card          {RecordId, Uid, CardType (15: customer), IsIndividual, CompanyName, Name (last name), Name2 (first name)}
//   BusinessEvent of an invoice (Type 6): {RecordId, Uid, Type, CardId, DateOccurred, CachedAmount, CachedTaxAmount,
//                 AppliedAmount, AllocatedAmount}; its total is CachedAmount + CachedTaxAmount, its balance due the total
//                 less (AppliedAmount - AllocatedAmount), as the adapter's contact queries work it out.
// An invoice statement lists the customer's invoices with a balance due (with "include invoices up to the statement
// date": those dated up to ToDate); an activity statement lists the invoices dated FromDate to ToDate, after an opening
// balance of what the invoices dated before FromDate still owe. The amount due is what the listed (and opening) invoices
// still owe; finance charges are not worked out by the stand-in.
// A sale to print is its BusinessEvent row (Type 6) and its BusinessEventLine rows in LineNumber order (see
// SaleEventServices.cs), each financial line with the tax of its TaxTransactionComponent rows. A cheque to print is
// a spend money transaction's BusinessEvent row (Type 4, see TransferEventServices.cs) and its payee's Card row.
// A purchase to print is a bill (its BusinessEvent row, Type 7, printed as Original) or a purchase order or quote (its
// PurchaseOrder row, printed as any other status) with its lines and their tax (see PurchaseServices.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.Core.Services.FormDataModelFactory;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Statements;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Banking;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Purchases;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Sales;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Statements;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class FormDataModelFactoryService : IFormDataModelFactoryService
    {
        private const int InvoiceType = 6;

        private const int BillType = 7;

        private const int HeaderLineType = 7;

        private readonly CompanyFile _companyFile;

        public FormDataModelFactoryService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public IEnumerable<ICustomForm> GetCustomForms()
        {
            lock (_companyFile.Store.SyncRoot)
                return _companyFile.Store.Rows("CustomForm").Select(r => (ICustomForm)new CustomForm(r)).ToList();
        }

        public object GetStatementData(FormSubCategories subCategory, FormStatementParams statementParams)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var card = Rows.ById(_companyFile.Store, "Card", statementParams.RecordId);
                if (card == null || card.GetInt("CardType") != (int)CardType.Customer)
                    throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no customer card {statementParams.RecordId}.");

                var invoices = Rows.Where(_companyFile.Store, "BusinessEvent", "CardId", statementParams.RecordId)
                    .Where(r => r.GetInt("Type") == InvoiceType)
                    .Select(Line)
                    .OrderBy(l => l.Date).ThenBy(l => l.RecordId)
                    .ToList();

                var statement = new StatementFormModel
                {
                    Uid = card.GetGuid("Uid") ?? Guid.Empty,
                    CardRecordId = statementParams.RecordId,
                    CustomerName = card.GetBool("IsIndividual") ? $"{card.GetString("Name2")} {card.GetString("Name")}".Trim() : card.GetString("CompanyName"),
                    ToDate = statementParams.ToDate
                };

                IEnumerable<StatementFormLine> listed;
                if (subCategory == FormSubCategories.ACTIVITY_STATEMENTS)
                {
                    statement.FromDate = statementParams.FromDate;
                    statement.OpeningBalance = invoices.Where(l => l.Date < statementParams.FromDate).Sum(l => l.BalanceDue);
                    listed = invoices.Where(l => l.Date >= statementParams.FromDate && l.Date <= statementParams.ToDate);
                }
                else
                {
                    listed = invoices.Where(l => l.BalanceDue != 0 && (!statementParams.IncludeInvoicesUpToStatementDate || l.Date <= statementParams.ToDate));
                }

                foreach (var line in listed)
                    statement.Lines.Add(line);
                statement.AmountDue = statement.OpeningBalance + statement.Lines.Sum(l => l.BalanceDue);
                return statement;
            }
        }

        public object GetPurchaseData(FormPurchaseParams purchaseParams)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var store = _companyFile.Store;
                var isOrder = purchaseParams.PurchaseStatus != FormPurchaseStatus.Original;
                var purchase = isOrder ? Rows.ById(store, "PurchaseOrder", purchaseParams.RecordId) : Rows.ById(store, "BusinessEvent", purchaseParams.RecordId);
                if (purchase == null || !isOrder && purchase.GetInt("Type") != BillType)
                    throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no {(isOrder ? "purchase order" : "bill")} {purchaseParams.RecordId}.");

                var card = Rows.ById(store, "Card", purchase.GetInt("CardId"));
                var model = new PurchaseFormModel
                {
                    Uid = purchase.GetGuid("Uid") ?? Guid.Empty,
                    RecordId = purchaseParams.RecordId,
                    Number = purchase.GetString("Description"),
                    Date = purchase.GetDate("DateOccurred"),
                    SupplierName = card == null ? null : card.GetBool("IsIndividual") ? $"{card.GetString("Name2")} {card.GetString("Name")}".Trim() : card.GetString("CompanyName"),
                    Subtotal = purchase.GetDecimal("CachedAmount"),
                    Tax = purchase.GetDecimal("CachedTaxAmount")
                };
                var lines = isOrder ? Rows.Where(store, "PurchaseOrderLine", "ParentPurchaseOrderId", purchaseParams.RecordId) : Rows.Where(store, "BusinessEventLine", "ParentId", purchaseParams.RecordId);
                foreach (var line in lines.OrderBy(r => r.GetInt("LineNumber") ?? int.MaxValue))
                {
                    var lineTax = Rows.Where(store, "TaxTransaction", isOrder ? "PurchaseOrderLineId" : "BusinessEventLineId", line.GetInt("RecordId") ?? 0)
                        .SelectMany(t => Rows.Where(store, "TaxTransactionComponent", "TaxTransactionId", t.GetInt("RecordId") ?? 0))
                        .Sum(c => c.GetDecimal("Amount"));
                    model.Lines.Add(new SaleFormLine { Description = line.GetString("Description"), Amount = line.GetDecimal("Amount"), Tax = lineTax });
                }
                return model;
            }
        }

        public object GetSaleData(FormInvoiceParams invoiceParams)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var store = _companyFile.Store;
                var sale = Rows.ById(store, "BusinessEvent", invoiceParams.RecordId);
                if (sale == null || sale.GetInt("Type") != InvoiceType)
                    throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no sale {invoiceParams.RecordId}.");

                var card = Rows.ById(store, "Card", sale.GetInt("CardId"));
                var subtotal = sale.GetDecimal("CachedAmount");
                var tax = sale.GetDecimal("CachedTaxAmount");
                var model = new SaleFormModel
                {
                    Uid = sale.GetGuid("Uid") ?? Guid.Empty,
                    RecordId = invoiceParams.RecordId,
                    Number = sale.GetString("Description"),
                    Date = sale.GetDate("DateOccurred"),
                    CustomerName = card == null ? null : card.GetBool("IsIndividual") ? $"{card.GetString("Name2")} {card.GetString("Name")}".Trim() : card.GetString("CompanyName"),
                    ShipToAddress = sale.GetString("Address"),
                    Subtotal = subtotal,
                    Tax = tax,
                    Total = subtotal + tax,
                    BalanceDue = subtotal + tax - (sale.GetDecimal("AppliedAmount") - sale.GetDecimal("AllocatedAmount"))
                };
                foreach (var line in Rows.Where(store, "BusinessEventLine", "ParentId", invoiceParams.RecordId).OrderBy(r => r.GetInt("LineNumber") ?? int.MaxValue))
                {
                    var isHeader = line.GetInt("Type") == HeaderLineType;
                    var lineTax = Rows.Where(store, "TaxTransaction", "BusinessEventLineId", line.GetInt("RecordId") ?? 0)
                        .SelectMany(t => Rows.Where(store, "TaxTransactionComponent", "TaxTransactionId", t.GetInt("RecordId") ?? 0))
                        .Sum(c => c.GetDecimal("Amount"));
                    model.Lines.Add(new SaleFormLine
                    {
                        Description = line.GetString("Description"),
                        Amount = isHeader ? (decimal?)null : line.GetDecimal("Amount"),
                        Tax = isHeader ? (decimal?)null : lineTax
                    });
                }
                return model;
            }
        }

        public object GetChequeData(FormPrintingParams chequeParams)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var store = _companyFile.Store;
                var payment = Rows.ById(store, "BusinessEvent", chequeParams.RecordId);
                if (payment == null || payment.GetInt("Type") != (int)API.Enums.BusinessEventOfType.Spend)
                    throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no spend money {chequeParams.RecordId}.");

                var card = Rows.ById(store, "Card", payment.GetInt("CardId"));
                return new ChequeFormModel
                {
                    Uid = payment.GetGuid("Uid") ?? Guid.Empty,
                    RecordId = chequeParams.RecordId,
                    Number = payment.GetString("Description"),
                    Date = payment.GetDate("DateOccurred"),
                    PayeeName = card == null ? null : card.GetBool("IsIndividual") ? $"{card.GetString("Name2")} {card.GetString("Name")}".Trim() : card.GetString("CompanyName"),
                    PayeeAddress = payment.GetString("Address"),
                    Memo = payment.GetString("Memo"),
                    Amount = payment.GetDecimal("CachedAmount") + payment.GetDecimal("CachedTaxAmount")
                };
            }
        }

        private static StatementFormLine Line(JObject row)
        {
            var total = row.GetDecimal("CachedAmount") + row.GetDecimal("CachedTaxAmount");
            return new StatementFormLine
            {
                RecordId = row.GetInt("RecordId") ?? 0,
                Uid = row.GetGuid("Uid"),
                Date = row.GetDate("DateOccurred"),
                Amount = total,
                BalanceDue = total - (row.GetDecimal("AppliedAmount") - row.GetDecimal("AllocatedAmount"))
            };
        }

        private sealed class CustomForm : ICustomForm
        {
            public CustomForm(JObject row)
            {
                Id = row.GetInt("RecordId") ?? 0;
                FormName = row.GetString("FormName");
                Description = row.GetString("Description");
                FormCategory = row.GetInt("FormCategory");
                FormSubCategory = row.GetInt("FormSubCategory");
            }

            public int Id { get; }

            public string FormName { get; }

            public string Description { get; }

            public int? FormCategory { get; }

            public int? FormSubCategory { get; }
        }
    }
}
