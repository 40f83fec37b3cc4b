/*
 * Exposes bills read-only through the shared extended readable repository, which runs its queries
 * through a BillRepositoryQueryHelperEx.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BillRepository : ReadableRepositoryEx<Bill>
    {
        /// <summary>
        /// The helper and the repository share the same request log writer.
        /// </summary>
        public BillRepository(IApiRequestLogWriter requestLogWriter) : base(new BillRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
