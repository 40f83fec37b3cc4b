using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// IDefaultAccountHelper interface provides access to a set of Default Account Helper methods.
    /// </summary>
    public interface IDefaultAccountHelper
    {
        /// <summary>
        /// Gets a Default Account.
        /// </summary>
        /// <param name="companyFile">ApiCompanyFile instance where the client wishes to perform the actions.</param>
        /// <param name="settingType">DefaultAccountSettingType of the Default Account the client wishes to query.</param>
        /// <returns>Nullable value of System.Int32 with the internal value of Account RecordID representing the Account.</returns>
        Nullable<Int32> GetDefaultAccountId(ApiCompanyFile companyFile, DefaultAccountSettingType settingType);

        /// <summary>
        /// Gets the liability account id for tax tracking.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <returns>Returns NULL if liability tracking doesn't exist.</returns>
        Nullable<Int32> LiabilityAccountTrackingId(ApiCompanyFile companyFile);

        /// <summary>
        /// Gets the default account Id of the Trade Debtor.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <returns>The default trade debtor account id.</returns>
        Nullable<Int32> GetTradeDebtorAccountId(ApiCompanyFile companyFile);

        /// <summary>
        /// Get the undeposited funds account id
        /// </summary>
        /// <param name="companyFile">the company file</param>
        /// <returns></returns>
        Nullable<Int32> GetUndepositedFundsAccountId(ApiCompanyFile companyFile);

        /// <summary>
        /// Gets the auto deposit account id.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <returns></returns>
        Nullable<Int32> GetAutoDepsoitsAccountId(ApiCompanyFile companyFile);

        /// <summary>
        /// Gets the electronic payments account id.
        /// </summary>
        /// <param name="apiCompanyFile">The api company file.</param>
        /// <returns></returns>
        Nullable<Int32> GetElectronicPaymentsAccountId(ApiCompanyFile apiCompanyFile);

        /// <summary>
        /// Gets the default trade creditors account id.
        /// </summary>
        /// <param name="apiCompanyFile">The API company file.</param>
        /// <returns></returns>
        Nullable<Int32> GetTradeCreditorsAccountId(ApiCompanyFile apiCompanyFile);

        /// <summary>
        /// Gets the default wages expense account id.
        /// </summary>
        /// <param name="apiCompanyFile">The API company file.</param>
        /// <returns></returns>
        Nullable<Int32> GetWagesExpenseAccountId(ApiCompanyFile apiCompanyFile);

        /// <summary>
        /// Gets the deposits collected account id.
        /// </summary>
        /// <param name="apiCompanyFile">The API company file.</param>
        /// <returns></returns>
        Nullable<Int32> GetDepositsCollectedAccountId(ApiCompanyFile apiCompanyFile);

		/// <summary>
		/// Get the tax code from the account
		/// </summary>
		/// <param name="companyFile"></param>
		/// <param name="accountId"></param>
		/// <returns></returns>
		Guid GetAccountTaxCode(ApiCompanyFile companyFile, int accountId);
	}
}
