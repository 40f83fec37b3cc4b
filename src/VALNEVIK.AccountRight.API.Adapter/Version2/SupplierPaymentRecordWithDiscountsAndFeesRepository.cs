/*
 * Runs a supplier payment that carries discounts and fees as an operation. The base
 * OperationRepository is built with the log writer and command context and calls ExecuteOperation,
 * which hands the company file and request to an injected operation helper and returns that
 * helper's response.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public class SupplierPaymentRecordWithDiscountsAndFeesRepository : OperationRepository<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>
  {
    private IOperationHelper<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse> OperationHelper { get; set; }
    public SupplierPaymentRecordWithDiscountsAndFeesRepository(
      IApiRequestLogWriter logWriter,
      ICommandContext commandContext,
      IOperationHelper<SupplierPaymentRecordWithDiscountsAndFees,
        SupplierPaymentRecordWithDiscountsAndFeesResponse> operationHelper) : base(logWriter, commandContext)
    {
      OperationHelper = operationHelper;
    }

    protected override SupplierPaymentRecordWithDiscountsAndFeesResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, SupplierPaymentRecordWithDiscountsAndFees request)
    {
      // All the work is delegated to the helper, and the company file is passed as both of its
      // first two arguments.
      return OperationHelper.Execute(apiCompanyFile, apiCompanyFile,request);
    }
  }
}
