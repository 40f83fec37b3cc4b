/*
 * Exposes miscellaneous bills through the shared bill repository base, wiring in the miscellaneous
 * query and command helpers with the PO purchase form type.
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

  public class BillMiscellaneousRepository : Version2.BillRepositoryBase<BillMiscellaneous>
  {
    public BillMiscellaneousRepository(IApiRequestLogWriter requestLogWriter)
      : base(new BillMiscellaneousRepositoryQueryHelperEx(requestLogWriter), new BillMiscellaneousRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter, FormPurchaseType.PO)
    {
    }

    public override byte[] GetDocument(Core.Interfaces.IApiCompanyFile context, Guid id, Uri uri)
    {
      // Document rendering is not offered for this layout, so every call throws
      // ResourceNotSupportedException.
      throw new ResourceNotSupportedException();
    }
  }
}
