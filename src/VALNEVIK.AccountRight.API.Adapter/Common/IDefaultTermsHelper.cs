using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
	/// <summary>
	/// Supplier and customer terms are read through separate methods, each taking the record id of
	/// that contact in the given company file.
	/// </summary>
	public interface IDefaultTermsHelper
	{
		/// <summary>
		/// Retrieve the terms for a supplier
		/// </summary>
		/// <param name="accountRightCompanyFile">The company file</param>
		/// <param name="supplierId">The subject supplier</param>
		/// <returns></returns>
		TermEntity GetSupplierTerms(ApiCompanyFile accountRightCompanyFile, int supplierId);

		/// <summary>
		/// Retrieve the terms for a customer
		/// </summary>
		/// <param name="accountRightCompanyFile">The company file</param>
		/// <param name="customerId">The subject customer</param>
		/// <returns></returns>
		TermEntity GetCustomerTerms(ApiCompanyFile accountRightCompanyFile, int customerId);
	}
}
