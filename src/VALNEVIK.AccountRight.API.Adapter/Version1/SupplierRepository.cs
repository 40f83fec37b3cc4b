namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

    /// <summary>
    /// The supplier repository.
    /// </summary>
    public class SupplierRepository : AccountRightRepository<ICard, IRepositoryCommandHelper<ICard, Supplier, ICardService>, ICardService,
        CardEntity, Supplier>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SupplierRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public SupplierRepository(IApiRequestLogWriter requestLogWriter)
            : this(new SupplierRepositoryQueryHelper(requestLogWriter), new SupplierRepositoryCommandHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SupplierRepository"/> class.
        /// </summary>
        /// <param name="queryHelper">The query helper.</param>
        /// <param name="commandHelper">The command helper.</param>
        /// <param name="requestLogWriter">The request log writer.</param>
        internal SupplierRepository(IRepositoryQueryHelper<CardEntity, Supplier> queryHelper,
            IRepositoryCommandHelper<ICard, Supplier, ICardService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}
