/*
 * Command helper for employee payment summary ETP documents. It only binds the base class to the
 * card aggregate, the ETP contract and the card service, and adds no behaviour of its own.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using VALNEVIK.AccountRight.API.Adapter.Common;
  using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
  using VALNEVIK.AccountRight.API.Version2.Contracts;
  using VALNEVIK.Huxley.API.Entities;
  using VALNEVIK.Huxley.API.Services.Entities;

  public class EmployeePaymentDetailsSummaryETPCommandHelper : CommandHelperBase2<ICard, EmployeePaymentSummaryETP, ICardService, ICommandContext>
  {
    public EmployeePaymentDetailsSummaryETPCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
      : base(requestLogWriter, commandContext)
    {
    }
  }
}
