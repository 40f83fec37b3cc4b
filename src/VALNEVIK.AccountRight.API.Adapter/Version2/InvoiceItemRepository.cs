/*
 * Serves item-layout sale invoices by passing invoice query and command helpers to the shared
 * invoice repository base and naming the layout used when an invoice is rendered. Construction
 * either builds default helpers or accepts injected helpers and XPS rendering collaborators, and
 * document output is delegated to the base GetXps.
 */
using System;
using System.Windows.Xps;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using SD.LLBLGen.Pro.ORMSupportClasses;
using FormInvoiceType = VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices.FormInvoiceType;
using FormSubCategories = VALNEVIK.Huxley.RF.API.FormTemplates.FormSubCategories;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using InvoiceLayoutType = VALNEVIK.Huxley.API.Entities.InvoiceLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Repository for InvoiceItem
    /// </summary>
    public class InvoiceItemRepository : InvoiceRepositoryBase<InvoiceItem>
    {
        /// <summary>
        /// Builds its own query helper, command helper and a new CommandContext from the one log
        /// writer, then defers to the private constructor, which sets the form invoice type to
        /// Item.
        /// </summary>
        public InvoiceItemRepository(IApiRequestLogWriter requestLogWriter)
            :
                this(new InvoiceItemRepositoryQueryHelperEx(requestLogWriter),
                     new InvoiceItemRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                     requestLogWriter)
        { }
        
        private InvoiceItemRepository(ICustomerFormQueryHelper<InvoiceItem> queryHelper,
                                      IRepositoryCommandHelper4<ISaleEvent, InvoiceItem, Huxley.API.Services.Accounting.ISaleEventServiceLocalTax> commandHelper,
                                      IApiRequestLogWriter requestLogWriter)
            : base(queryHelper,
                   commandHelper,
                   requestLogWriter,
                   FormInvoiceType.Item) { }

        /// <summary>
        /// Takes the XPS creation dispatcher and creator directly for callers that supply their
        /// own; this overload passes no form invoice type to the base.
        /// </summary>
        internal InvoiceItemRepository(ICustomerFormQueryHelper<InvoiceItem> queryHelper,
                                            IRepositoryCommandHelper4<ISaleEvent, InvoiceItem, Huxley.API.Services.Accounting.ISaleEventServiceLocalTax> commandHelper,
                                            IApiRequestLogWriter requestLogWriter,
                                            IXpsCreationDispatcher xpsCreationDispatcher,
                                            IXpsCreator xpsInvoiceCreator)
            : base(queryHelper,
                   commandHelper,
                   requestLogWriter,
                   xpsCreationDispatcher,
                   xpsInvoiceCreator)
        {
        }

        /// <summary>
        /// Returns the invoice with the given id rendered by GetXps as XPS bytes, using the item
        /// invoice layout, the Other form subcategory and the ForUsePreferences template type.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri, InvoiceLayoutType.ItemInvoice,
                          FormSubCategories.Other, FormTemplateType.ForUsePreferences);
        }
    }
}
