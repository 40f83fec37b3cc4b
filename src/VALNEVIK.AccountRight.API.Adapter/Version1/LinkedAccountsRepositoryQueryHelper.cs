namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// The linked accounts repository query helper.
    /// </summary>
    internal class LinkedAccountsRepositoryQueryHelper : QueryHelperBase<CompanyDefaultAccountEntity, LinkedAccount>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="LinkedAccountsRepositoryQueryHelper"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public LinkedAccountsRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Gets the highest value defined by an enumeration.
        /// </summary>
        /// <typeparam name="TEnum">The enumeration type.</typeparam>
        /// <returns>The highest value of the enumeration.</returns>
        private static TEnum GetHighestValue<TEnum>() => Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Max();

        /// <summary>
        /// Maps a huxley LLBL entity to an api entity.
        /// </summary>
        public override Func<CompanyDefaultAccountEntity, ApiCompanyFile, LinkedAccount> MapHuxleyLLBLEntityToApiEntity =>
            (huxleyEntity, companyFile) => new LinkedAccount
                                           {
                                               RowVersion = ((byte[])huxleyEntity.ChangeCtr).ToLong(),
                                               Id = huxleyEntity.AccountIndex.ToString(),
                                               Description =
                                                   huxleyEntity.AccountIndex <= (int)GetHighestValue<DefaultAccountSettingType>()
                                                       ? ((DefaultAccountSettingType)huxleyEntity.AccountIndex).ToString()
                                                       : string.Empty,
                                               LinkedAccountId = huxleyEntity.Account.Maybe(t => t.ToAccountId())
                                           };

        /// <summary>
        /// The get selected item prediate filter.
        /// </summary>
        /// <param name="id">
        /// The identifier.
        /// </param>
        /// <returns>
        /// A <see cref="IPredicate"/> that can be used as a filter to retrieve an item of this type.
        /// </returns>
        public override IPredicate GetSelectedItemPredicate(string id) => CompanyDefaultAccountFields.AccountIndex == id;

        /// <summary>
        /// Gets the api entity query.
        /// </summary>
        /// <returns>
        /// An <see cref="EntityQuery{TEntity}"/> to retrieve api entities.
        /// </returns>
        public override EntityQuery<CompanyDefaultAccountEntity> GetApiEntityQuery() => new QueryFactory().CompanyDefaultAccount
            .Include(CompanyDefaultAccountFields.IsNeeded, CompanyDefaultAccountFields.AccountRecordId, CompanyDefaultAccountFields.AccountIndex, CompanyDefaultAccountFields.RecordId, CompanyDefaultAccountFields.ChangeCtr)
            .WithPath(
                CompanyDefaultAccountEntity.PrefetchPathAccount.WithInclusions(AccountFields.AcctType, AccountFields.AccountNumber));
    }
}
