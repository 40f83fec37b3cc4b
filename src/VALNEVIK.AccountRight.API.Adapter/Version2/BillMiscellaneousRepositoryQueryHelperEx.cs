/*
 * Reads miscellaneous-layout bills and attaches job and account links to their lines.
 * GetAdditionalLinks fills JobLinks from the distinct job ids on the lines and also fills
 * AccountLinks, both held as instance state. BuildLine reads AccountLinks for every line, so the
 * links must be loaded before lines are built.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  internal class BillMiscellaneousRepositoryQueryHelperEx : BillWithLinesRepositoryQueryHelperEx<BillMiscellaneous, BillMiscellaneousLine>
  {
    public BillMiscellaneousRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
    {
    }

    protected override BillLayoutType? BillType
    {
      get { return BillLayoutType.Miscellaneous; }
    }

    private Dictionary<int, AccountLink> AccountLinks { get; set; }

    protected override IEnumerable<BillMiscellaneous> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
    {
      return base.GetEntities(apiCompanyFile, filterPredicate).Where(i => i.BillType == BillLayoutType.Miscellaneous);
    }

    protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<BillLineQueryDto>> lines)
    {
      var jobIds = lines.SelectMany(line => line.Value.Where(x => x.JobId != null)).Select(l => l.JobId.GetValueOrDefault()).Distinct().ToArray();
      JobLinks = Dto.AdapterLinkHelpers.GetJobLinks(adapter, jobIds);

      // Unlike the job lookup, no ids from the lines are passed for accounts.
      AccountLinks = Dto.AdapterLinkHelpers.GetAccountLinks(adapter);
    }

    protected override BillMiscellaneousLine BuildLine(BillLineQueryDto eventLine, bool isTaxInclusive)
    {
      var line = base.BuildLine(eventLine, isTaxInclusive);
      // Every line gets an account; a null AccountId is looked up as key 0, and a key that was not
      // loaded makes the indexer throw.
      line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
      return line;
    }
  }
}
