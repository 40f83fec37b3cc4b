/*
 * Renders a customer statement of invoices as an XPS document in the statements form category.
 * GetDocument first copies three flags and an end date from the request URI's query string onto
 * the repository's XPS creator. It then asks the base to build the document with the service
 * invoice layout, the statement invoice subcategory and the unpaid mailing-label template as
 * default. The public constructor supplies a StatementInvoiceXpsCreator. The internal constructor
 * takes any creator, yet rendering casts it to IStatementXpsCreator.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using InvoiceLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceLayoutType;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using System.Collections.Specialized;
using System.Net.Http;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class StatementInvoiceRepository : XpsDocumentRepositoryBase4<StatementInvoice,
        ISaleEventService,ISaleEvent>,
        IGetDocument<IApiCompanyFile>
    {
        public StatementInvoiceRepository(IApiRequestLogWriter requestLogWriter) :
            this(requestLogWriter, new StatementInvoiceXpsCreator(new FormDataModelFactoryHelper(), requestLogWriter))
        {
        }

        internal StatementInvoiceRepository(IApiRequestLogWriter requestLogWriter, IXpsCreator creator) :
            base(new StatementRepositoryQueryHelperEx<StatementInvoice>(requestLogWriter),
                new StatementRepositoryCommandHelper<StatementInvoice>(requestLogWriter, new CommandContext()), requestLogWriter, new XpsCreationDispatcher(),
                creator, FormCategories.statements)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Must run before GetXps so that the creator carries this request's options when the
            // form is built.
            UpdateXpsCreatorFromUri(uri);

            return GetXps(context, id, uri, (int)InvoiceLayoutType.ServiceInvoice,
                FormSubCategories.SalesStatementInvoice, FormTemplateType.CFStatementInvoiceUnpaidMailingLabel);
        }

        /// <summary>
        /// Every missing key yields null, which Convert.ToBoolean turns into false. Boolean.Parse
        /// rules apply, so True and true both give true, while a value such as 1 throws
        /// FormatException.
        /// </summary>
        internal void UpdateXpsCreatorFromUri(Uri uri)
        {
            // Throws InvalidCastException if the creator passed to the internal constructor does
            // not implement IStatementXpsCreator.
            var creator = (IStatementXpsCreator)XpsCreator;
            NameValueCollection qsParser = uri.ParseQueryString();

            creator.AddFinanceChargesToAmountDue =
                Convert.ToBoolean(qsParser["addFinanceChargesToAmountDue"]);
            creator.IncludeInvoicesUpToStatementDate =
                Convert.ToBoolean(qsParser["includeInvoicesUpToStatementDate"]);
            creator.ItemizedPaymentDetailsForEachInvoice = Convert.ToBoolean(
                qsParser["itemizedPaymentDetailsForEachInvoice"]);
            // This method reads no start date. An absent toDate leaves ToDate at
            // DateTime.MinValue, and an unparsable one throws FormatException.
            creator.ToDate = Convert.ToDateTime(qsParser["toDate"]);
        }
    }
}
