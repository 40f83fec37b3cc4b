/*
 * Looks up the account record id that a company file assigns to a default-account setting, by
 * reading the CompanyDefaultAccount row whose AccountIndex matches that setting.
 * GetDefaultAccountId runs the one query, and each public Get method is a one-line wrapper that
 * passes it a fixed setting type. Every call opens and disposes its own ApiAdapter, so lookups
 * hold no state between them. A setting with no row yields null rather than an error.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class DefaultAccountHelper : IDefaultAccountHelper
    {
        private class TaxCodeDto
        {
            public Guid UID { get; set; }
        }

        public int? GetDefaultAccountId(ApiCompanyFile companyFile, DefaultAccountSettingType settingType)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var queryFactory = new QueryFactory();
                // Include limits the fetch to AccountRecordId, because that is the only value
                // returned.
                var query = queryFactory
                    .CompanyDefaultAccount
                    .Include(CompanyDefaultAccountFields.AccountRecordId)
                    .Where(CompanyDefaultAccountFields.AccountIndex == settingType);

                // SingleOrDefault gives null when no row matches and throws if two rows share the
                // index; Maybe then turns the row into its AccountRecordId, with null as the
                // supplied fallback.
                return adapter.FetchQueryEntity(query)
                    .SingleOrDefault()
                    .Maybe(a => a.AccountRecordId, () => (int?)null);

            }
        }

        /// <summary>
        /// A thin wrapper over GetDefaultAccountId; the other getters below follow the same
        /// pattern, each with its own setting type.
        /// </summary>
        public int? LiabilityAccountTrackingId(ApiCompanyFile companyFile)
        {
            return GetDefaultAccountId(companyFile, DefaultAccountSettingType.LiabilityAccountTrackingID);
        }

        public int? GetTradeDebtorAccountId(ApiCompanyFile companyFile)
        {
            return GetDefaultAccountId(companyFile, DefaultAccountSettingType.AccountsReceivable);
        }

        public int? GetUndepositedFundsAccountId(ApiCompanyFile companyFile)
        {
            return GetDefaultAccountId(companyFile, DefaultAccountSettingType.UndepositedFunds);
        }

        public int? GetAutoDepsoitsAccountId(ApiCompanyFile companyFile)
        {
            return GetDefaultAccountId(companyFile, DefaultAccountSettingType.AutoDeposits);
        }

        public int? GetElectronicPaymentsAccountId(ApiCompanyFile apiCompanyFile)
        {
            return GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.ElectronicPayments);
        }

        /// <summary>
        /// This passes LiabilityAccountTrackingID, the same setting that LiabilityAccountTrackingId
        /// uses, so both methods return the same id for a company file.
        /// </summary>
        public int? GetTradeCreditorsAccountId(ApiCompanyFile apiCompanyFile)
        {
            return GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.LiabilityAccountTrackingID);
        }

        public int? GetWagesExpenseAccountId(ApiCompanyFile apiCompanyFile)
        {
            return GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.WagesExpenses);
        }

        public int? GetDepositsCollectedAccountId(ApiCompanyFile apiCompanyFile)
        {
            return GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.DepositsCollected);
        }
    }
}
