/*
 * Query helpers that turn invoice line query results into contract invoice lines. The plain
 * invoice helper maps no lines and reports no layout type. The generic helper for invoices with
 * lines filters, orders and builds each line, and picks the line builder by the invoice's layout
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version1;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class InvoiceRepositoryQueryHelperEx : InvoiceRepositoryQueryHelperBaseEx<Invoice, InvoiceLine>
    {
        public InvoiceRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override void MapLines(Invoice invoice, IList<InvoiceLineQueryDto> lines)
        {

        }

        protected override InvoiceLayoutType? InvoiceType
        {
            get { return null; }
        }
    }
    internal abstract partial class InvoiceWithLinesRepositoryQueryHelperEx<TInvoice, TLine> : InvoiceRepositoryQueryHelperBaseEx<TInvoice, TLine>
        , ICustomerFormQueryHelper<TInvoice> where TInvoice : InvoiceWithLines<TLine>, new() where
        TLine : InvoiceLine, new()
    {
        #region Constructors

        protected InvoiceWithLinesRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        #endregion

        protected override void MapLines(TInvoice invoice, IList<InvoiceLineQueryDto> lines)
        {
            // Note lines are dropped and the rest are sorted by LineNumber, so the list order
            // comes from LineNumber and not from the order of the query results.
            invoice.Lines = lines.Where(x => x.Type != LineType.NoteLine).OrderBy(x => x.LineNumber).Select(line =>
            {
                // Only ProfessionalForeign and ServiceForeign layouts pass the third argument,
                // which is true when the invoice has a foreign currency set.
                if (invoice.InvoiceType != InvoiceLayoutType.ProfessionalForeign && invoice.InvoiceType != InvoiceLayoutType.ServiceForeign)
                {
                    return BuildLine(line, invoice.IsTaxInclusive);
                }

                return BuildLine(line, invoice.IsTaxInclusive, invoice.ForeignCurrency != null);
            }).ToList();
        }
    }
}
