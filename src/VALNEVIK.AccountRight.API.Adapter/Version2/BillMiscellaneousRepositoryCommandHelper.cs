/*
 * Maps miscellaneous bill lines from the API onto purchase event lines when a bill is written.
 * PrepareSurrogateKeyMaps resolves the account UIDs used by the lines to ids and stores them in
 * AccountLookups. MapLine then reads that map for each line, so the maps must be prepared before
 * any line is mapped.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System.Linq;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public class BillMiscellaneousRepositoryCommandHelper : BillRepositoryCommandHelperBase<BillMiscellaneous, BillMiscellaneousLine>
  {
    public BillMiscellaneousRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
      : base(requestLogWriter, commandContext)
    {
    }

    protected override PurchaseLayoutType LayoutType
    {
      get
      {
        return PurchaseLayoutType.Miscellaneous;
      }
    }

    protected override void MapLine(ApiCompanyFile companyFile, BillMiscellaneousLine apiLine, IPurchaseEventFinancialLine huxleyLine,
      BillSurrogateKeys surrogateKeys)
    {
      huxleyLine.Amount.Value = apiLine.Total;
      // The UID is checked first so the indexer below cannot miss; an unknown UID raises a
      // ValidationException with error 3001 against the UID field.
      if (apiLine.Account != null && !surrogateKeys.AccountLookups.ContainsKey(apiLine.Account.UID))
      {
        throw new ValidationException(new[] { new ValidationResult(Error.CreateError(3001,
          string.Format("The Account with UID of '{0}' cannot be found.", apiLine.Account.UID),
          "UID")) });
      }

      huxleyLine.JobId = GetJobId(apiLine, surrogateKeys);
      var accountsKeysMap = surrogateKeys.AccountLookups;
      // For a line with no account, 0 is given to Maybe as the fallback id.
      huxleyLine.AccountId = apiLine.Account.Maybe(a => accountsKeysMap[a.UID].Id, 0);
    }
    protected override BillSurrogateKeys PrepareSurrogateKeyMaps(ApiCompanyFile companyFile, BillMiscellaneous apiEntity)
    {

      var surrogateKeys = base.PrepareSurrogateKeyMaps(companyFile, apiEntity);

      // Only lines that name an account contribute a UID to the lookup.
      var accountsKeysMap = this.CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(
        companyFile, apiEntity.Lines.Where(t => t.Account != null).Select(t=>t.Account.UID).ToArray());

      surrogateKeys.AccountLookups = accountsKeysMap;

      return surrogateKeys;
    }
  }
}
