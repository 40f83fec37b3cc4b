/*
 * Loads profit-split data in the constructor: the current-earnings equity account id, the profit
 * splits and their allocations, all fetched through the supplied adapter. The setters are private,
 * so after construction the context holds exactly what was read then, with no later refresh.
 * Callers must therefore build a new context to see changed data.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    public partial class AccountRegisterProfitSplitContext : IAccountRegisterProfitSplitContext
    {
        public int? CurrentEarningsAcountId { get; private set; }
		public IList<ProfitSplitDto> ProfitSplits { get; private set; }
		public IList<ProfitSplitAllocationDto> ProfitSplitAllocations { get; private set; }

		public AccountRegisterProfitSplitContext(IDataAccessAdapter adapter)
        {
            CurrentEarningsAcountId = GetEquityAccountCurrentEarningsId(adapter);
			// Fetched splits pass through CalculateRangeAndApplyOrdering before being stored,
			// while allocations are kept as fetched.
			ProfitSplits = adapter.FetchQuery(ProfitSplitsQuery()).CalculateRangeAndApplyOrdering();
			ProfitSplitAllocations = adapter.FetchQuery(ProfitSplitAllocationsQuery());
        }

	    /// <summary>
	    /// Finds the company default-account row for the current-earnings setting and fetches only
	    /// its AccountRecordId column.
	    /// </summary>
	    private static int? GetEquityAccountCurrentEarningsId(IDataAccessAdapter adapter)
	    {
		    var query = new QueryFactory().CompanyDefaultAccount
			    .Where(CompanyDefaultAccountFields.AccountIndex == DefaultAccountSettingType.CurrentEarningsAccount)
			    .Include(CompanyDefaultAccountFields.AccountRecordId);

		    // FirstOrDefault plus the null-conditional means a company file with no such default
		    // row yields null rather than throwing.
		    var setting = adapter.FetchQueryEntity(query).FirstOrDefault();
		    return setting?.AccountRecordId;
	    }
    }
}
