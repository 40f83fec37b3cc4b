/*
 * Looks up the payment terms assigned to a supplier or to a customer in an AccountRight company
 * file. Each method opens its own ApiAdapter on the given company file and queries the contact's
 * buying or selling detail rows. It prefetches the linked Term with only the listed fields, then
 * returns the Term of the first row through Maybe. The one shared instance is created on first
 * access to Instance and holds no state.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public class DefaultTermsHelper : IDefaultTermsHelper
    {
        /// <summary>
        /// Backing field for Instance, set on the first read and reused after that.
        /// </summary>
        private static DefaultTermsHelper _instance;

        private DefaultTermsHelper()
        {
        }

        public static DefaultTermsHelper Instance => _instance ?? (_instance = new DefaultTermsHelper());

        public TermEntity GetSupplierTerms(ApiCompanyFile accountRightCompanyFile, int supplierId)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                // Include limits the fetched detail columns to the supplier id. The prefetch path
                // loads only the four term fields the supplier side needs, so other Term
                // properties stay unloaded.
                var query = new QueryFactory()
                    .SupplierBuyingDetail
                    .Include(SupplierBuyingDetailFields.SupplierId)
                    .WithPath(SupplierBuyingDetailEntity.PrefetchPathTerm.WithInclusions(
                        TermFields.PaymentType,
                        TermFields.NumberOfDaysForBalanceDue,
                        TermFields.NumberOfDaysForDiscount,
                        TermFields.DiscountForEarlyPayment))
                    .Where(SupplierBuyingDetailFields.SupplierId == supplierId);

                var supplierBuyingDetails = adapter.FetchQueryEntity(query);

                // Only the first matching detail row is used, even if several are returned.
                return supplierBuyingDetails.FirstOrDefault().Maybe(a => a.Term);
            }
        }

        public TermEntity GetCustomerTerms(ApiCompanyFile accountRightCompanyFile, int customerId)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                // Mirrors the supplier query but also loads ChargeForLatePayment, which only the
                // customer side fetches.
                var query = new QueryFactory()
                    .CustomerSellingDetail
                    .Include(CustomerSellingDetailFields.CustomerId)
                    .WithPath(CustomerSellingDetailEntity.PrefetchPathTerm.WithInclusions(
                        TermFields.PaymentType,
                        TermFields.NumberOfDaysForBalanceDue,
                        TermFields.NumberOfDaysForDiscount,
                        TermFields.DiscountForEarlyPayment,
                        TermFields.ChargeForLatePayment))
                    .Where(CustomerSellingDetailFields.CustomerId == customerId);

                var customerSellingDetails = adapter.FetchQueryEntity(query);

                return customerSellingDetails.FirstOrDefault().Maybe(a => a.Term);
            }
        }
    }
}
