using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;


namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    /// <summary>
    /// AccountRegisterRepository Class
    /// </summary>
    public class AccountRegisterRepository : ReadableAccountRightRepository<IAccountRegister, AccountRegisterEntity, AccountRegister>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountRegisterRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public AccountRegisterRepository(IApiRequestLogWriter requestLogWriter)
            : this(new AccountRegisterRepositoryQueryHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountRegisterRepository"/> class.
        /// </summary>
        /// <param name="queryHelper">The query helper.</param>
        /// <param name="requestLogWriter">The request log writer.</param>
        internal AccountRegisterRepository(IRepositoryQueryHelper<AccountRegisterEntity, AccountRegister> queryHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
        }
    }
}
