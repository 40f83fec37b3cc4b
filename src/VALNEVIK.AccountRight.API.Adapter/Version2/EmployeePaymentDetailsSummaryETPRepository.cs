/*
 * Repository that serves employee payment summary ETP documents through the XPS document base. It
 * wires in its own query and command helpers, the latter with a new CommandContext. The XPS
 * dispatcher, creator and form categories are passed on unchanged.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using VALNEVIK.AccountRight.API.Adapter.Common;
  using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
  using VALNEVIK.AccountRight.API.Version2.Contracts;
  using VALNEVIK.Huxley.API.Entities;
  using VALNEVIK.Huxley.API.Services.Entities;
  using VALNEVIK.Huxley.RF.API.FormTemplates;

  public class EmployeePaymentDetailsSummaryETPRepository : XpsDocumentRepositoryBase2<EmployeePaymentSummaryETP, ICardService, ICard>
  {
    public EmployeePaymentDetailsSummaryETPRepository(
      IApiRequestLogWriter requestLogWriter,
      IXpsCreationDispatcher xpsCreationDispatcher,
      IXpsCreator xpsCreator,
      FormCategories formCategories)
      : base(new EmployeePaymentDetailsSummaryETPQueryHelper(requestLogWriter), new EmployeePaymentDetailsSummaryETPCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter, xpsCreationDispatcher, xpsCreator, formCategories)
    {
    }
  }
}
