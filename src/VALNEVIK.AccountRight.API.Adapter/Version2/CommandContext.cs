/*
 * Supplies helper objects to command helpers and runs a unit of work inside a transaction scope.
 * Each helper except DefaultTermsHelper is created on first access and reused for the life of this
 * context; DefaultTermsHelper comes from a shared Instance.
 */
using System;
using System.Transactions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CommandContext : ICommandContext
    {
        private DefaultAccountHelper _defaultAccountHelper;
        private SurrogateKeyHelper _surrogateKeyHelper;
        private ICustomerPaymentHelper _customerPaymentHelper;
        private ISupplierPaymentHelper _supplierPaymentHelper;

        public IDefaultAccountHelper DefaultAccountHelper => _defaultAccountHelper ?? (_defaultAccountHelper = new DefaultAccountHelper());
        public ISurrogateKeyHelper SurrogateKeyHelper => _surrogateKeyHelper ?? (_surrogateKeyHelper = new SurrogateKeyHelper());
        public ICustomerPaymentHelper CustomerPaymentHelper => _customerPaymentHelper ?? (_customerPaymentHelper = new CustomerPaymentHelper());
        public ISupplierPaymentHelper SupplierPaymentHelper => _supplierPaymentHelper ?? (_supplierPaymentHelper = new SupplierPaymentHelper());

        public IDefaultTermsHelper DefaultTermsHelper => Helpers.DefaultTermsHelper.Instance;

        /// <summary>
        /// Changes are submitted before Complete is called. If the action or SubmitChanges throws,
        /// Complete is skipped and the scope is disposed without it.
        /// </summary>
        public void RunAndSubmitChangesInTransactionScope(ApiCompanyFile companyFile, Action<IDataSession> action)
        {
            // This cast throws if CompanyFile is not an ISAPICompanyFile, whereas the `as` on the
            // next line yields a null connection instead.
            var sApiCompanyFile = (ISAPICompanyFile)companyFile.CompanyFile;
            var connection = ((ICompanyFile) sApiCompanyFile).Connection as ISAPIConnection;

            using (var txScope = new HuxleyTransactionScope(connection))
            {
                using (var unitOfWork = sApiCompanyFile.GetNewUnitOfWork(false))
                {
                    action(unitOfWork);
                    unitOfWork.SubmitChanges();
                }
                txScope.Complete();
            }
        }
    }
}
