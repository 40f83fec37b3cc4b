using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Version2 = VALNEVIK.AccountRight.API.Version2;
    /// <summary>
    /// The Personal repository class.
    /// </summary>
    public class PersonalCardRepository :
        RepositoryEx4<Version2.Contracts.PersonalCard, ICardService, VALNEVIK.Huxley.API.Entities.ICard>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersonalCardRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The Request Log Writer.</param>
        /// <exception cref="ArgumentNullException">if the requestLogWriter is null.</exception>
        public PersonalCardRepository(IApiRequestLogWriter requestLogWriter)
            : base(new PersonalRepositoryQueryHelperEx(requestLogWriter), new PersonalRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }
    }
}
