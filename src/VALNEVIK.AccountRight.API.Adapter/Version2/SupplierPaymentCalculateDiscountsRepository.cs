/*
 * Repository for the supplier-payment discount calculation that passes each request to an injected
 * operation helper, while the base OperationRepository receives the log writer and command
 * context.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierPaymentCalculateDiscountsRepository
		: OperationRepository<SupplierPaymentCalculateDiscounts, SupplierPaymentCalculateDiscountsResponse>
	{
		private readonly IOperationHelper<SupplierPaymentCalculateDiscounts, SupplierPaymentCalculateDiscountsResponse> _operationHelper;

		public SupplierPaymentCalculateDiscountsRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IOperationHelper<SupplierPaymentCalculateDiscounts, SupplierPaymentCalculateDiscountsResponse> operationHelper)
			: base( requestLogWriter, commandContext )
		{
			_operationHelper = operationHelper;
		}

		protected override SupplierPaymentCalculateDiscountsResponse ExecuteOperation( ApiCompanyFile apiCompanyFile, SupplierPaymentCalculateDiscounts request )
		{
			// The same company file is passed as both of the helper's first two arguments.
			return _operationHelper.Execute( apiCompanyFile, apiCompanyFile, request );
		}
	}
}
