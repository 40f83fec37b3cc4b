/*
 * Builds the employee payment-details repository. It pairs a query helper with a command helper,
 * and the command helper gets a fresh CommandContext. The same request log writer is passed to
 * both helpers and to the base repository.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  #region

  using VALNEVIK.AccountRight.API.Adapter.Common;
  using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
  using VALNEVIK.AccountRight.API.Version2.Contracts;
  using VALNEVIK.Huxley.API.Entities;
  using VALNEVIK.Huxley.API.Services.Entities;

  #endregion

  public class EmployeePaymentDetailsRepository : RepositoryEx2<EmployeePaymentDetails, ICardService, ICard>
  {
    public EmployeePaymentDetailsRepository(IApiRequestLogWriter requestLogWriter)
      : base(new EmployeePaymentDetailsRepositoryQueryHelperEx(requestLogWriter), new EmployeePaymentDetailsCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
    {
    }
  }
}
