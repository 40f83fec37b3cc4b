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
    /// The personal card repository.
    /// </summary>
    public class PersonalCardRepository : AccountRightRepository<ICard, IRepositoryCommandHelper<ICard, PersonalCard, ICardService>, ICardService,
        CardEntity, PersonalCard>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="PersonalCardRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public PersonalCardRepository(IApiRequestLogWriter requestLogWriter)
            : this(new PersonalRepositoryQueryHelper(requestLogWriter), new PersonalRepositoryCommandHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="PersonalCardRepository"/> class.
        /// </summary>
        /// <param name="queryHelper">The query helper.</param>
        /// <param name="commandHelper">The command helper.</param>
        /// <param name="requestLogWriter">The request log writer.</param>
        internal PersonalCardRepository(IRepositoryQueryHelper<CardEntity, PersonalCard> queryHelper,
            IRepositoryCommandHelper<ICard, PersonalCard, ICardService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}
