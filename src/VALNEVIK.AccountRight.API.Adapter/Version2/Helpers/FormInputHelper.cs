/*
 * Builds the form input object for a form request from its category, sub-category, template name
 * and request URI. Sales and purchase requests choose the concrete input from the fifth path
 * segment of the URI. Statement requests read their options and dates from the query string. A
 * null URI throws InvalidDataMappingException, and any category or sub-category combination not
 * handled throws ResourceNotSupportedException.
 */
using System;
using System.Net.Http;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.Huxley.API.Forms;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public class FormInputHelper
    {
        public IFormInput CreateFormInput(int id, FormCategories formCategory, FormSubCategories formSubCategory, string templateName, Uri uri)
        {
            // Checked first because every branch below reads the URI's segments or query string.
            if (uri == null)
            {
                throw new InvalidDataMappingException("Request is not mapped.");
            }

            if (formCategory == FormCategories.SALES)
            {
                var subCategoryName = FormTypesUtil.GetSubCategoryName(formSubCategory);
                var uriSegments = uri.Segments;
                // Uri.Segments keeps the leading "/" and each segment's trailing slash. For
                // "/api/a/b/Quote/5", the segments are "/", "api/", "a/", "b/", "Quote/", "5", so
                // index 4 is "Quote/". The comparison ignores case.
                if (uriSegments.Length > 4 && uriSegments[4].ToUpper().Equals("QUOTE/", StringComparison.OrdinalIgnoreCase))
                {
                    return new QuoteFormInput(id, subCategoryName, templateName);
                }

                if (uriSegments.Length > 4 && uriSegments[4].ToUpper().Equals("ORDER/", StringComparison.OrdinalIgnoreCase))
                {
                    return new SalesOrderFormInput(id, subCategoryName, templateName);
                }

                // Any other fifth segment, or a path with fewer than five segments, produces an
                // invoice input.
                return new InvoiceFormInput(id, subCategoryName, templateName);
            }

            if (formCategory == FormCategories.STATEMENTS)
            {
                if (formSubCategory == FormSubCategories.ACTIVITY_STATEMENTS)
                {
                    var queryCollection = UriExtensions.ParseQueryString(uri);
                    // Convert turns a null value into false or DateTime.MinValue. It throws
                    // FormatException on text it cannot parse.
                    var addFinanceChargesToAmountDue = Convert.ToBoolean(queryCollection["addFinanceChargesToAmountDue"]);
                    var toDate = Convert.ToDateTime(queryCollection["toDate"]);
                    var fromDate = Convert.ToDateTime(queryCollection["fromDate"]);

                    return new ActivityStatementFormInput(id, templateName, addFinanceChargesToAmountDue, fromDate, toDate);
                }

                // Statement requests with any other sub-category leave this block and reach the
                // final exception.
                if (formSubCategory == FormSubCategories.INVOICE_STATEMENTS)
                {
                    var queryCollection = UriExtensions.ParseQueryString(uri);
                    var includeInvoicesUpToStatementDate = Convert.ToBoolean(queryCollection["includeInvoicesUpToStatementDate"]);
                    var itemizedPaymentDetailsForEachInvoice = Convert.ToBoolean(queryCollection["itemizedPaymentDetailsForEachInvoice"]);
                    var addFinanceChargesToAmountDue = Convert.ToBoolean(queryCollection["addFinanceChargesToAmountDue"]);
                    var toDate = Convert.ToDateTime(queryCollection["toDate"]);

                    return new InvoiceStatementFormInput(id, templateName, includeInvoicesUpToStatementDate, itemizedPaymentDetailsForEachInvoice, addFinanceChargesToAmountDue, toDate);
                }
            }

            if (formCategory == FormCategories.PURCHASES)
            {
                var uriSegments = uri.Segments;
                var newPurchaseOrderRequestUri = UriExtensions.ParseQueryString(uri);
                // The title is read before the bill check, so a bill receives it as sent, which
                // may be null or empty. Only purchase orders get the "Purchase order" default.
                var purchaseOrderTitle = newPurchaseOrderRequestUri["title"];

                if (uriSegments.Length > 4 && uriSegments[4].ToUpper().Equals("BILL/", StringComparison.OrdinalIgnoreCase))
                {
                    return new BillFormInput(id, FormTypesUtil.GetSubCategoryName(formSubCategory), templateName, purchaseOrderTitle);
                }

                if (string.IsNullOrEmpty(purchaseOrderTitle))
                {
                    purchaseOrderTitle = "Purchase order";
                }

                return new PurchaseOrderFormInput(id, FormTypesUtil.GetSubCategoryName(formSubCategory), templateName, purchaseOrderTitle);
            }

            // Reached for any other category, and for statement sub-categories not handled above.
            throw new ResourceNotSupportedException();
        }
    }
}
