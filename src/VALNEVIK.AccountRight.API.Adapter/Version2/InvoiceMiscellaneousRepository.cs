/*
 * Exposes miscellaneous invoices as a repository. It wires a miscellaneous-specific query helper
 * and command helper into the shared invoice repository base. Printable documents are refused for
 * this invoice kind.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using ISaleEventService = VALNEVIK.Huxley.API.Services.Accounting.ISaleEventService;
using ISaleEventServiceLocalTax = VALNEVIK.Huxley.API.Services.Accounting.ISaleEventServiceLocalTax;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceMiscellaneousRepository : InvoiceRepositoryBase<InvoiceMiscellaneous>
    {
        /// <summary>
        /// Default wiring: each repository builds its own query helper and command helper. The
        /// command helper gets a fresh CommandContext and shares the caller's request log writer.
        /// </summary>
        public InvoiceMiscellaneousRepository(IApiRequestLogWriter requestLogWriter)
            : this(new InvoiceMiscellaneousRepositoryQueryHelperEx(requestLogWriter),
                   new InvoiceMiscellaneousRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Passes FormInvoiceType.Miscellaneous to the base, which the injecting constructor below
        /// does not do.
        /// </summary>
        private InvoiceMiscellaneousRepository(ICustomerFormQueryHelper<InvoiceMiscellaneous> queryHelper,
                                               IRepositoryCommandHelper4<ISaleEvent, InvoiceMiscellaneous, ISaleEventServiceLocalTax> commandHelper,
                                               IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Miscellaneous)
        {
        }

        /// <summary>
        /// Lets callers supply their own helpers and XPS collaborators, which keeps rendering
        /// replaceable without the default wiring.
        /// </summary>
        internal InvoiceMiscellaneousRepository(ICustomerFormQueryHelper<InvoiceMiscellaneous> queryHelper,
                                                IRepositoryCommandHelper4<ISaleEvent, InvoiceMiscellaneous, ISaleEventServiceLocalTax
                                                    > commandHelper, IApiRequestLogWriter requestLogWriter,
                                                IXpsCreationDispatcher xpsCreationDispatcher,
                                                IXpsCreator xpsInvoiceCreator)
            : base(queryHelper, commandHelper, requestLogWriter, xpsCreationDispatcher, xpsInvoiceCreator)
        {
        }

        /// <summary>
        /// Overrides the base document call, so requesting a rendered miscellaneous invoice always
        /// fails with ResourceNotSupportedException instead of producing bytes.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            throw new ResourceNotSupportedException();
        }
    }
}
