/*
 * Repository for employee cards. The public constructor builds the default employee query and
 * command helpers, all sharing one request log writer. The internal constructor takes any helpers
 * and passes them to the shared repository base.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class EmployeeRepository : AccountRightRepository<ICard, IRepositoryCommandHelper<ICard, Employee, ICardService>, ICardService, CardEntity, Employee>
    {
        public EmployeeRepository(IApiRequestLogWriter requestLogWriter)
            : this(new EmployeeRepositoryQueryHelper(requestLogWriter), new EmployeeRepositoryCommandHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Lets other code in the assembly supply its own query and command helpers instead of the
        /// defaults.
        /// </summary>
        internal EmployeeRepository(
            IRepositoryQueryHelper<CardEntity, Employee> queryHelper,
            IRepositoryCommandHelper<ICard, Employee, ICardService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}
