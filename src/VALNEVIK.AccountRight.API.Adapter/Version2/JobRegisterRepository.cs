/*
 * Exposes job register records as a read-only resource. The repository passes a
 * JobRegisterRepositoryQueryHelperEx, built with the request log writer, to its base class. It has
 * no insert, update or delete members of its own.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;


namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class JobRegisterRepository : ReadableRepositoryEx<JobRegister>
    {
        public JobRegisterRepository(IApiRequestLogWriter requestLogWriter)
            : base(new JobRegisterRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
