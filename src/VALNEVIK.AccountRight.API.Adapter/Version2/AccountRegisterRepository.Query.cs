/*
 * Two unfiltered projections for the account register query helper: the register rows with their
 * activity, adjustment and 13-period figures, and a light view of accounts with type, number and
 * parent. Each call builds a fresh DynamicQuery, and filtering and execution are left to the
 * caller.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class AccountRegisterRepositoryQueryHelperEx
    {
        /// <summary>
        /// The account registers: one row per account and month.
        /// </summary>
        private static DynamicQuery<AccountRegisterDto> AccountRegistersQuery()
        {
            // No Where clause is applied, so every register row in the company file is projected.
            // UnitCount is nullable, so a row without a count comes back as null instead of
            // failing the conversion.
            return new QueryFactory().Create()
                .Select(() => new AccountRegisterDto
                {
                    RecordId = AccountRegisterFields.RecordId.ToValue<int>(),
                    UID = AccountRegisterFields.Uid.ToValue<Guid>(),
                    ChangeCtr = AccountRegisterFields.ChangeCtr.ToValue<byte[]>(),
                    AccountId = AccountRegisterFields.AccountId.ToValue<int>(),
                    Activity = AccountRegisterFields.Activity.ToValue<decimal>(),
                    Activity13Period = AccountRegisterFields.Activity13Period.ToValue<decimal>(),
                    Adjustment = AccountRegisterFields.Adjustment.ToValue<decimal>(),
                    Adjustment13Period = AccountRegisterFields.Adjustment13Period.ToValue<decimal>(),
                    Month = AccountRegisterFields.Month.ToValue<int>(),
                    Year = AccountRegisterFields.Year.ToValue<int>(),
                    UnitCount = AccountRegisterFields.UnitCount.ToValue<decimal?>()
                });
        }

        /// <summary>
        /// Every account's number, type and parent, as the profit split needs them.
        /// </summary>
        private static DynamicQuery<AccountLightDto> AccountQuery()
        {
            // ParentPtr is projected as a nullable ParentAccountId, so an account with no parent
            // gives null. AcctType stays the raw short stored in the table.
            return new QueryFactory().Create()
                .Select(() => new AccountLightDto
                {
                    RecordId = AccountFields.RecordId.ToValue<int>(),
                    AcctType = AccountFields.AcctType.ToValue<short>(),
                    AccountNumber = AccountFields.AccountNumber.ToValue<int>(),
                    ParentAccountId = AccountFields.ParentPtr.ToValue<int?>()
                });
        }
    }
}
