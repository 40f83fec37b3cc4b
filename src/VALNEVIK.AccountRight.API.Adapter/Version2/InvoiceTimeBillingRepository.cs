/*
 * Repository for time-billing invoices that plugs a time-billing query helper and command helper
 * into the shared invoice repository base, and produces the printable document. The public
 * constructor creates its own helpers with a new CommandContext. The internal constructor instead
 * receives the helpers and the XPS collaborators from the caller. GetDocument renders the invoice
 * as XPS through the base GetXps.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.RF.API.FormTemplates;
    using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters;
    using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
    using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

    /// <summary>
    /// Reads and Writes InvoiceTimeBilling Objects to the Repository
    /// </summary>
    /// <seealso cref="VALNEVIK.AccountRight.API.Adapter.Version2.InvoiceRepositoryBase{VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceTimeBilling}" />
    public class InvoiceTimeBillingRepository : InvoiceRepositoryBase<InvoiceTimeBilling>
    {
        /// <summary>
        /// Builds the default query and command helpers, with a new CommandContext for the command
        /// helper, and passes them to the private constructor.
        /// </summary>
        public InvoiceTimeBillingRepository(IApiRequestLogWriter requestLogWriter)
            : this(new InvoiceTimeBillingRepositoryQueryHelperEx(requestLogWriter), new InvoiceTimeBillingRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Tells the base that this repository serves the Timebilling form invoice type.
        /// </summary>
        private InvoiceTimeBillingRepository(ICustomerFormQueryHelper<InvoiceTimeBilling> queryHelper, IRepositoryCommandHelper4<ISaleEvent, InvoiceTimeBilling, ISaleEventServiceLocalTax> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Timebilling)
        {
        }

        /// <summary>
        /// Passes the given XPS creation dispatcher and creator to the base in place of a form
        /// invoice type.
        /// </summary>
        internal InvoiceTimeBillingRepository(
            ICustomerFormQueryHelper<InvoiceTimeBilling> queryHelper,
            IRepositoryCommandHelper4<ISaleEvent, InvoiceTimeBilling, ISaleEventServiceLocalTax> commandHelper,
            IApiRequestLogWriter requestLogWriter,
            IXpsCreationDispatcher xpsCreationDispatcher,
            IXpsCreator xpsInvoiceCreator)
           : base(queryHelper, commandHelper, requestLogWriter, xpsCreationDispatcher, xpsInvoiceCreator)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Uses the fully qualified name to select the Huxley entities' InvoiceLayoutType,
            // because the contracts namespace imported here also defines one. The time-billing
            // form subcategory and template complete the request.
            return this.GetXps(context, id, uri, global::VALNEVIK.Huxley.API.Entities.InvoiceLayoutType.ProductTimebilling, FormSubCategories.InvoiceTimeBilling, FormTemplateType.InvoiceTimeBilling);
        }
    }
}
