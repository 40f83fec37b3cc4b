/*
 * Reads account register rows, each carrying an account, a year, a month and activity and
 * adjustment amounts, and maps them to the version 1 AccountRegister contract. GetApiEntityQuery
 * limits the select to the mapped fields and prefetches each row's account with its type and
 * number, from which the mapping builds AccountId. GetSelectedItemPredicate narrows the query to
 * one record id, and both are supplied to the base class through overrides.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Globalization;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal class AccountRegisterRepositoryQueryHelper : QueryHelperBase<AccountRegisterEntity, AccountRegister>
    {
        public AccountRegisterRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Id is the record id as invariant-culture text and RowVersion is the change counter as a
        /// long. The period-13 activity and adjustment fill the year-end properties.
        /// </summary>
        public override Func<AccountRegisterEntity, ApiCompanyFile, AccountRegister> MapHuxleyLLBLEntityToApiEntity =>
            (huxleyEntity, companyFile) => new AccountRegister
            {
                Id = huxleyEntity.RecordId.ToString(CultureInfo.InvariantCulture),
                RowVersion = huxleyEntity.ChangeCtr.ToLong(),
                AccountId = huxleyEntity.Account.Maybe(t => t.ToAccountId()),
                Year = huxleyEntity.Year,
                Month = huxleyEntity.Month,
                Activity = huxleyEntity.Activity,
                Adjustment = huxleyEntity.Adjustment,
                YearEndActivity = huxleyEntity.Activity13Period,
                YearEndAdjustment = huxleyEntity.Adjustment13Period
            };

        /// <summary>
        /// The id comes in as text and is compared with the record id field unchanged.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id) => AccountRegisterFields.RecordId == id;

        /// <summary>
        /// Include restricts the fetch to these fields, so a property added to the mapping needs
        /// its field added here too.
        /// </summary>
        public override EntityQuery<AccountRegisterEntity> GetApiEntityQuery() => new QueryFactory().AccountRegister
            .Include(AccountRegisterFields.RecordId, AccountRegisterFields.ChangeCtr, AccountRegisterFields.AccountId, AccountRegisterFields.Year, AccountRegisterFields.Month,
                AccountRegisterFields.Activity, AccountRegisterFields.Adjustment, AccountRegisterFields.Activity13Period, AccountRegisterFields.Adjustment13Period)
            .WithPath(AccountRegisterEntity.PrefetchPathAccount.WithInclusions(AccountFields.AcctType, AccountFields.AccountNumber));
    }
}
