/*
 * Bundles the helpers a command needs with a method that takes a company file and an action
 * receiving an IDataSession. The method's name says the action runs in a transaction scope with
 * changes submitted.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface ICommandContext
    {
        IDefaultAccountHelper DefaultAccountHelper { get; }

        ISurrogateKeyHelper SurrogateKeyHelper { get; }

        ICustomerPaymentHelper CustomerPaymentHelper { get; }

        ISupplierPaymentHelper SupplierPaymentHelper { get; }

        /// <summary>
        /// Gets the IDefaultTermsHelper instance.
        /// </summary>
        IDefaultTermsHelper DefaultTermsHelper { get; }

        void RunAndSubmitChangesInTransactionScope(ApiCompanyFile companyFile, System.Action<IDataSession> action);
    }
}
