/*
 * Exposes professional bills through the shared bill repository base, using the professional query
 * and command helpers and the Bill purchase form type.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using VALNEVIK.AccountRight.API.Core.Base;
  using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
  using VALNEVIK.AccountRight.API.Version2.Contracts;
  using VALNEVIK.Huxley.RF.API.FormTemplates;
  using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
  using System;
  using VALNEVIK.Huxley.API.Entities;
  using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

  public class BillProfessionalRepository : Version2.BillRepositoryBase<BillProfessional>
  {
    public BillProfessionalRepository(IApiRequestLogWriter requestLogWriter)
      : base(
      new BillProfessionalRepositoryQueryHelperEx(requestLogWriter), new BillProfessionalRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter, FormPurchaseType.Bill)
    {
    }

    public override byte[] GetDocument(Core.Interfaces.IApiCompanyFile context, Guid id, Uri uri)
    {
      // Renders the bill with the professional layout, the purchase-orders form subcategory and
      // the ProfessionalItem template, passing null as the final argument.
      return this.GetXps(context, id, uri, VALNEVIK.Huxley.API.Entities.PurchaseLayoutType.Professional, FormSubCategories.PurchaseOrders, FormTemplateType.ProfessionalItem, null);
    }
  }
}
