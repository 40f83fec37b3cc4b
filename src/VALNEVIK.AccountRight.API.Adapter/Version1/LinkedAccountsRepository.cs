namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

    /// <summary>
    /// The linked accounts repository.
    /// </summary>
    public class LinkedAccountsRepository : ReadableAccountRightRepository<IAggregateRoot, CompanyDefaultAccountEntity, LinkedAccount>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="LinkedAccountsRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public LinkedAccountsRepository(IApiRequestLogWriter requestLogWriter) : this(new LinkedAccountsRepositoryQueryHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LinkedAccountsRepository"/> class.
        /// </summary>
        /// <param name="queryHelper">The query helper.</param>
        /// <param name="requestLogWriter">The request log writer.</param>
        internal LinkedAccountsRepository(IRepositoryQueryHelper<CompanyDefaultAccountEntity, LinkedAccount> queryHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter)
        {
        }
    }
}
