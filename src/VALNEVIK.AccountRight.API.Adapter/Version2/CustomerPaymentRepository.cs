using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Customer payments are read through the query helper and written as receive-payment events
    /// through the command helper. Both are given the same request log writer.
    /// </summary>
    public class CustomerPaymentRepository : RepositoryEx4<CustomerPayment,
                                                            IReceivePaymentEventService,
                                                            IReceivePaymentEvent>
    {
        public CustomerPaymentRepository(IApiRequestLogWriter requestLogWriter)
            : this(new CustomerPaymentRepositoryQueryHelperEx(requestLogWriter), 
                   // Always create a new CommandContext - we are going to apply changes to this list as soon as this Repository's Save is called....
                   // otherwise, we may complete cash allocations to other records that we have no idea about, and that does not make sense for only having a partial save.
                   // We MUST NOT share the ICommandContext here - we've created this in the first place, because we own it and know what we're doing with it.
                   new CustomerPaymentRepositoryCommandHelper(requestLogWriter,
                                                                new CommandContext()), 
                   requestLogWriter)
        {
        }

        /// <summary>
        /// Takes prebuilt helpers. A command helper passed in here should follow the public
        /// constructor's rule: its command context must not be shared with other repositories.
        /// </summary>
        internal CustomerPaymentRepository(IQueryHelperEx<CustomerPayment> queryHelper, 
                                           IRepositoryCommandHelper4<IReceivePaymentEvent, CustomerPayment, IReceivePaymentEventService> commandHelper,
                                           IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}
