/*
 * Builds the form-printing parameters for printing a sale as an XPS document. The invoice status
 * and invoice type are fixed at construction. For each record to print, the class overrides the
 * base creator's metadata hook and returns a single FormInvoiceParams that holds the requested
 * copy count and those two values. The query helper and the request log writer pass unchanged to
 * the base XpsCreator.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using FormInvoiceStatus = VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices.FormInvoiceStatus;
using FormInvoiceType = VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices.FormInvoiceType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SaleXpsCreator : XpsCreator
    {
        private readonly FormInvoiceStatus _invoiceStatus;
        private readonly FormInvoiceType _formInvoiceType;

        public SaleXpsCreator(
            IFormDataModelFactoryHelper queryHelper,
            FormInvoiceStatus status,
            FormInvoiceType formInvoiceType,
            Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter)
        {
            _invoiceStatus = status;
            _formInvoiceType = formInvoiceType;
        }

        protected override IEnumerable<FormPrintingParams> GetFormPrintingMetadata(int recordId, int copies)
        {
            // The returned list holds exactly one entry on every call.
            var formParamsList = new List<FormPrintingParams>();
            var formParams = new FormInvoiceParams(recordId)
            {
                NoOfCopies = copies
            };
            ((BaseFormInvoiceParams)formParams).InvoiceStatus = _invoiceStatus;
            formParams.InvoiceType = _formInvoiceType;
            formParamsList.Add(formParams);
            return formParamsList;
        }
    }
}
