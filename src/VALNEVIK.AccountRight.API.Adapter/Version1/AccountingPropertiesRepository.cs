using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    /// <summary>
    /// AccountingPropertiesRepository Class
    /// </summary>
    public class AccountingPropertiesRepository : ReadableAccountRightRepository<IAggregateRoot, AccountingPropertyEntity, AccountingProperties>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountingPropertiesRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public AccountingPropertiesRepository(IApiRequestLogWriter requestLogWriter)
            : this(new AccountingPropertiesRepositoryQueryHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountingPropertiesRepository"/> class.
        /// </summary>
        /// <param name="queryHelper">The query helper.</param>
        /// <param name="requestLogWriter">The request log writer.</param>
        internal AccountingPropertiesRepository(IRepositoryQueryHelper<AccountingPropertyEntity, AccountingProperties> queryHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
        }
    }
}
