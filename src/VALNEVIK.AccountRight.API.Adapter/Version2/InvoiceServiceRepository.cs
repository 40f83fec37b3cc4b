/*
 * Serves service invoices by pairing the service query and command helpers with the shared invoice
 * repository base. The public constructor builds both helpers over the same request log writer and
 * gives the command helper a fresh CommandContext. The private constructor tags the repository
 * with the service form type. The internal constructor instead hands the base an XPS dispatcher
 * and creator, without a form type.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using SD.LLBLGen.Pro.ORMSupportClasses;
using HuxleyInvoiceLayoutType = VALNEVIK.Huxley.API.Entities.InvoiceLayoutType;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceServiceRepository : InvoiceRepositoryBase<InvoiceService>
    {
        public InvoiceServiceRepository(IApiRequestLogWriter requestLogWriter)
            : this(new InvoiceServiceRepositoryQueryHelperEx(requestLogWriter),
                new InvoiceServiceRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// This constructor is reachable only through the public one, which supplies both helpers.
        /// </summary>
        private InvoiceServiceRepository(ICustomerFormQueryHelper<InvoiceService> queryHelper,
            IRepositoryCommandHelper4<ISaleEvent, InvoiceService, ISaleEventServiceLocalTax> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Service)
        {
        }

        /// <summary>
        /// Lets code in the same assembly inject the helpers and the XPS collaborators directly.
        /// </summary>
        internal InvoiceServiceRepository(ICustomerFormQueryHelper<InvoiceService> queryHelper,
            IRepositoryCommandHelper4<ISaleEvent, InvoiceService, ISaleEventServiceLocalTax> commandHelper,
            IApiRequestLogWriter requestLogWriter, IXpsCreationDispatcher xpsCreationDispatcher,
            IXpsCreator xpsInvoiceCreator)
            : base(queryHelper, commandHelper, requestLogWriter, xpsCreationDispatcher, xpsInvoiceCreator)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Renders the invoice with this id as XPS bytes, with the layout, form subcategory and
            // template all fixed to their service variants.
            return GetXps(context, id, uri, HuxleyInvoiceLayoutType.Service, FormSubCategories.Service, FormTemplateType.ServiceInvoice);
        }
    }
}
