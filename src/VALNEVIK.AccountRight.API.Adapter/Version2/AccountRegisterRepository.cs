/*
 * Serves account registers as a read-only API resource, with OData filters on Year and Month
 * mapped to database fields. The query helper fetches every register row, the account links and
 * the account list through one adapter, then runs the profit split adjustment on the fetched rows
 * before mapping them to AccountRegister. A single-item request works through shared state:
 * GetSingleEntityPredicate stores the requested UID in _surrogateKey, and GetEntities later
 * filters the mapped registers by it in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	/// <summary>
	/// Public read-only repository that builds its own query helper from the same log writer it
	/// passes to the base.
	/// </summary>
	public class AccountRegisterRepository : ReadableRepositoryEx<AccountRegister>
	{
		public AccountRegisterRepository(IApiRequestLogWriter requestLogWriter)
			: base(new AccountRegisterRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
		{

		}
	}



	internal partial class AccountRegisterRepositoryQueryHelperEx : QueryHelperEx<AccountRegister>
	{
        /// <summary>
        /// Runs once per type and registers the OData paths for Year and Month, so filters on those
        /// properties translate to the matching register fields.
        /// </summary>
        static AccountRegisterRepositoryQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName<int>(i => i.Year)] = new PropertyMapEntry(AccountRegisterFields.Year);
            PropertyMapCache[GetFullODataPropertyPathName<int>(i => i.Month)] = new PropertyMapEntry(AccountRegisterFields.Month);
        }
		/// <summary>
		/// Account links keyed by account id, refreshed on each GetEntities call and read while the
		/// registers are enumerated.
		/// </summary>
		private Dictionary<int, AccountLink> _accountLinks;
        /// <summary>
        /// UID of the single register requested, shared between GetSingleEntityPredicate and the
        /// in-memory filter in GetEntities.
        /// </summary>
        private Guid _surrogateKey;

		public AccountRegisterRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        /// <summary>
        /// The returned predicate is empty, so nothing is filtered at the database; the id is kept
        /// for the in-memory filter, and the non-null predicate is what switches that filter on.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            _surrogateKey = id;
            return new PredicateExpression();
        }


		[ExcludeFromCoverage("Forced to implement")]
		protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
		{
			throw new NotImplementedException();
		}


		/// <summary>
		/// Always fetches all registers, because single-item selection happens in memory on the
		/// mapped results rather than in the query.
		/// </summary>
		protected override IEnumerable<AccountRegister> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
			var dtos = new List<AccountRegisterDto>();
            AccountRegisterProfitSplitHelper profitSplitHelper;

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                dtos = adapter.FetchQuery<AccountRegisterDto>(AccountRegistersQuery()).ToList();
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                var query = AccountQuery();
                var accounts = adapter.FetchQuery<AccountLightDto>(query);
                // ToDictionary throws if two accounts share a RecordId.
                var accountDictionary = accounts.ToDictionary(a => a.RecordId);
                var profitSplitContext = new AccountRegisterProfitSplitContext(adapter);
                profitSplitHelper = new AccountRegisterProfitSplitHelper(accountDictionary, profitSplitContext);
            }

            // Runs before the mapping below, so the mapped registers carry the
            // profit-split-adjusted values.
            profitSplitHelper.AdjustRegistersForProfitSplit(dtos);

            // The projection is lazy, so _accountLinks is read only when the result is enumerated,
            // and an AccountId missing from it throws KeyNotFoundException at that point.
            var registers = dtos.Select(x => new AccountRegister
            {
                UID = x.UID,
                RowVersion = x.ChangeCtr.ToLong(),
                Account = _accountLinks[x.AccountId],
                Activity = x.Activity,
                Adjustment = x.Adjustment,
                Month = x.Month,
                Year = x.Year,
                YearEndActivity = x.Activity13Period,
                YearEndAdjustment = x.Adjustment13Period,
                UnitCount = x.UnitCount
            });
            // A null predicate returns every register; any other predicate keeps only the register
            // whose UID matches _surrogateKey.
            return registers.Where(ar => filterPredicate == null || ar.UID == _surrogateKey);
        }
    }

}
