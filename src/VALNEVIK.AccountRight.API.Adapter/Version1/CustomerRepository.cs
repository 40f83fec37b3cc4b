/*
 * Customer repository that plugs the customer query and command helpers into the shared
 * AccountRight repository base. The public constructor builds both helpers around the same request
 * log writer.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class CustomerRepository : AccountRightRepository<ICard, IRepositoryCommandHelper<ICard, Customer, ICardService>, ICardService, CardEntity, Customer>
    {
        public CustomerRepository(IApiRequestLogWriter requestLogWriter)
            : this(new CustomerRepositoryQueryHelper(requestLogWriter), new CustomerRepositoryCommandHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Accepts any query and command helper pair, so alternative helpers can be supplied in
        /// place of the default customer ones.
        /// </summary>
        internal CustomerRepository(IRepositoryQueryHelper<CardEntity, Customer> queryHelper, IRepositoryCommandHelper<ICard, Customer, ICardService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}
