/*
 * Exposes professional invoices as a repository that uses professional-specific query and command
 * helpers over the shared invoice repository base. Unlike the miscellaneous repository, it can
 * render a printable document. GetDocument passes the professional layout, form subcategory and
 * template type to the base XPS rendering.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using ISaleEventService = VALNEVIK.Huxley.API.Services.Accounting.ISaleEventService;
using ISaleEventServiceLocalTax = VALNEVIK.Huxley.API.Services.Accounting.ISaleEventServiceLocalTax;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The suppression covers the coupling that comes from resolving many helper types in the
    /// constructors.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This factory method has to resolve a lot of dependencies to create the adapter")]
    public class InvoiceProfessionalRepository : InvoiceRepositoryBase<InvoiceProfessional>
    {
        /// <summary>
        /// Each repository builds its own helpers, and the command helper gets a fresh
        /// CommandContext.
        /// </summary>
        public InvoiceProfessionalRepository(IApiRequestLogWriter requestLogWriter)
            : this(
            new InvoiceProfessionalRepositoryQueryHelperEx(requestLogWriter),
            new InvoiceProfessionalRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// FormInvoiceType.Professional is passed to the base only on this path, not by the
        /// injecting constructor below.
        /// </summary>
        private InvoiceProfessionalRepository(ICustomerFormQueryHelper<InvoiceProfessional> queryHelper,
                                              IRepositoryCommandHelper4<ISaleEvent, InvoiceProfessional, ISaleEventServiceLocalTax> commandHelper,
                                              IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Professional)
        {
        }

        /// <summary>
        /// Accepts injected helpers and XPS collaborators so that rendering can be replaced.
        /// </summary>
        internal InvoiceProfessionalRepository(ICustomerFormQueryHelper<InvoiceProfessional> queryHelper,
                                               IRepositoryCommandHelper4<ISaleEvent, InvoiceProfessional, ISaleEventServiceLocalTax
                                                    > commandHelper, IApiRequestLogWriter requestLogWriter,
                                               IXpsCreationDispatcher xpsCreationDispatcher,
                                               IXpsCreator xpsInvoiceCreator)
            : base(queryHelper, commandHelper, requestLogWriter, xpsCreationDispatcher, xpsInvoiceCreator)
        {
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // The layout, subcategory and template arguments all select the professional variant.
            // Changing one without the others would pick a mismatched form.
            return GetXps(context, id, uri, Huxley.API.Entities.InvoiceLayoutType.Professional, FormSubCategories.Professional, FormTemplateType.ProfessionalInvoice);
        }
    }
}
