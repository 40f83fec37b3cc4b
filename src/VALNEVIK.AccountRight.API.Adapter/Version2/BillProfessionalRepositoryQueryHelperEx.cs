/*
 * Reads professional-layout bills on top of the generic bill-with-lines query helper. GetEntities
 * keeps only professional bills from the base results. GetAdditionalLinks loads the job links for
 * the distinct job ids and all account links. BuildLine reads the stored AccountLinks, so
 * GetAdditionalLinks must have run before any line is built.
 */
#region Using directives

using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Lines;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	internal class BillProfessionalRepositoryQueryHelperEx :
		BillWithLinesRepositoryQueryHelperEx<BillProfessional, BillProfessionalLine>
	{
		public BillProfessionalRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
			: base(requestLogWriter)
		{
		}

		protected override BillLayoutType? BillType
		{
			get { return BillLayoutType.Professional; }
		}

		/// <summary>
		/// Account links keyed by account id. GetAdditionalLinks fills this and BuildLine reads it.
		/// </summary>
		private Dictionary<int, AccountLink> AccountLinks { get; set; }

		protected override IEnumerable<BillProfessional> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
		{
			IEnumerable<BillProfessional> all = base.GetEntities(apiCompanyFile, filterPredicate);

			// The type filter runs over the enumerated base results, after the filter predicate
			// has already been applied.
			return all.Where(i => i.BillType == BillLayoutType.Professional);
		}


		protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<BillLineQueryDto>> lines)
		{
			// Professional lines also have Jobs

			var jobIds =
				lines.SelectMany(line => line.Value.Where(x => x.JobId.HasValue))
					.Select(l => l.JobId.GetValueOrDefault())
					.Distinct()
					.ToArray();

			// Lines without a job are skipped and the ids are de-duplicated, so job ids 5, 5, none
			// and 7 become [5, 7].
			JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobIds);

			// Every account link is loaded, not only those referenced by the lines.
			AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
		}

		protected override BillProfessionalLine BuildLine(BillLineQueryDto eventLine, bool isTaxInclusive)
		{
			// The base builds the common line fields. This override then attaches the account
			// found by the line's AccountId, and the line's date.
			var line = base.BuildLine(eventLine, isTaxInclusive);

			// professional bills have Job and Account as well as the normal tax calc

			line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
			line.Date = eventLine.Date;

			return line;
		}
	}
}
