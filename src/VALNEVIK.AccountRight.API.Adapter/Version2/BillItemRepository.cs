namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using Core.Interfaces;
    using Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using Huxley.RF.API.FormTemplates;
    using Huxley.RF.API.FormTemplates.Parameters.Invoices;
    using VALNEVIK.Huxley.API.Entities;
    using PurchaseLayoutType = VALNEVIK.Huxley.API.Entities.PurchaseLayoutType;
    using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

    /// <summary>
    /// A bill repository for the item bills.
    /// </summary>
    public class BillItemRepository : BillRepositoryBase<BillItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BillItemRepository" /> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public BillItemRepository(IApiRequestLogWriter requestLogWriter)
            : base(new BillItemRepositoryQueryHelperEx(requestLogWriter), new BillItemRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter, FormPurchaseType.ItemBill)
        {
        }

        // Documentation is inherited from the interface
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // The layout, form category and template type passed here choose the form that renders
            // an item bill.
            return GetXps(context, id, uri, PurchaseLayoutType.Item, FormSubCategories.PurchaseInvoices, FormTemplateType.ProfessionalTemplate);
        }
    }
}
