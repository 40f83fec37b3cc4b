/*
 * Exposes NZ GST reports through the read-only repository base. The public constructor wires the
 * GST query helper with a new validator and surrogate key helper.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public class NZGSTReportRepository : ReadableRepositoryEx<NZGSTReport>
  {
    public NZGSTReportRepository(IApiRequestLogWriter requestLogWriter)
      : this((IQueryHelperEx<NZGSTReport>) new NZGSTReportQueryHelper(requestLogWriter,
        (INzgstReportValidator) new NzgstReportValidator(),
        (ISurrogateKeyHelper) new SurrogateKeyHelper()), requestLogWriter)
    {
    }

    /// <summary>
    /// Accepts any query helper, so a different one can be supplied in place of the default wiring.
    /// </summary>
    internal NZGSTReportRepository(
      IQueryHelperEx<NZGSTReport> queryHelper,
      IApiRequestLogWriter requestLogWriter)
      : base(queryHelper, requestLogWriter)
    {
    }
  }
}
