using System;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using IApiRequestLogWriter = VALNEVIK.AccountRight.API.Core.Utilities.Extensions.IApiRequestLogWriter;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using PurchaseLayoutType = VALNEVIK.Huxley.API.Entities.PurchaseLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The PurchaseOrderItemRepository.
    /// </summary>
    public class PurchaseOrderItemRepository : PurchaseOrderRepositoryBase<PurchaseOrderItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PurchaseOrderItemRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The instance of the RequestLogWriter. Cannot be NULL.</param>
        /// <param name="multiCurrencyHelper">The instance of the MultiCurrencyHelper. Cannot be NULL.</param>
        public PurchaseOrderItemRepository(IApiRequestLogWriter requestLogWriter, IMultiCurrencyHelper multiCurrencyHelper)
            : base(new PurchaseOrderItemRepositoryQueryHelperEx(requestLogWriter),
                   new PurchaseOrderItemRepositoryCommandHelper(requestLogWriter, new CommandContext(), multiCurrencyHelper),
                   requestLogWriter,
                   FormPurchaseType.PurchaseOrder)
        {
        }

        /// <inheritdoc />
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // The document is rendered as XPS with the purchase order item email layout, under the
            // purchase order form subcategory.
            return base.GetXps(context, id, uri, PurchaseLayoutType.PurchaseOrderItemEmail, FormSubCategories.FormPurchaseOrder);
        }
    }
}
