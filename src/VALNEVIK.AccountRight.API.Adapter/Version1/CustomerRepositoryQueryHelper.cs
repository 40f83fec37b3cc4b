/*
 * Builds the customer list for a company file in two passes. The base helper's query returns the
 * contact-level customers, which are materialized into a list. A second query reads the customer
 * selling-detail rows with their tax codes, account, comment, price level and shipping method.
 * Each row is projected into a temporary Customer and its selling fields are copied onto the list
 * entry with the same Id. The updated list is returned as a queryable.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;

using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

using IApiRequestLogWriter = VALNEVIK.AccountRight.API.Core.Utilities.Extensions.IApiRequestLogWriter;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal class CustomerRepositoryQueryHelper : ContactRepositoryQueryHelper<Customer>
    {
        public CustomerRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Predicate that limits card rows to the customer card type, so this helper only sees
        /// customer cards.
        /// </summary>
        public override IPredicate IsExpectedCardType()
        {
            return CardFields.CardType == CardType.Customer;
        }

        public override IQueryable<Customer> GetApiEntities(ApiCompanyFile accountRightCompanyFile, ODataQueryOptions options, IPredicate businessEventFilter = null)
        {
            // Materialized so the same objects can be found and changed in place by the loop below
            // and then returned.
            List<Customer> apiEntities = base.GetApiEntities(accountRightCompanyFile, options, businessEventFilter).ToList();

            // The query has no filter, so selling-detail rows are read for every customer in the
            // file. Only rows whose customer is in the base result are used. Each prefetch path
            // loads just the one or two related fields the projection reads.
            EntityQuery<CustomerSellingDetailEntity> customerSellingDetailsQuery = new QueryFactory().CustomerSellingDetail
            .Include(CustomerSellingDetailFields.CustomerId, CustomerSellingDetailFields.Abnnumber, CustomerSellingDetailFields.Abnbranch, CustomerSellingDetailFields.BillingRate, CustomerSellingDetailFields.CreditLimit, CustomerSellingDetailFields.IsOnHold, CustomerSellingDetailFields.Memo, CustomerSellingDetailFields.VolumeDiscount, CustomerSellingDetailFields.PriceLevelId, CustomerSellingDetailFields.UseCustomerTaxCode, CustomerSellingDetailFields.InvoiceLayoutType, CustomerSellingDetailFields.BillingRate, CustomerSellingDetailFields.PrintedForm, CustomerSellingDetailFields.TaxIdNumber)
                .WithPath(CustomerSellingDetailEntity.PrefetchPathTaxCode.WithInclusions(TaxCodeFields.Code))
                .WithPath(CustomerSellingDetailEntity.PrefetchPathTaxCodeUsingFreight.WithInclusions(TaxCodeFields.Code))
                .WithPath(CustomerSellingDetailEntity.PrefetchPathAccount.WithInclusions(AccountFields.AcctType, AccountFields.AccountNumber))
                .WithPath(CustomerSellingDetailEntity.PrefetchPathComment.WithInclusions(CommentFields.Description))
                .WithPath(CustomerSellingDetailEntity.PrefetchPathPriceLevel.WithInclusions(PriceLevelFields.Name))
                .WithPath(CustomerSellingDetailEntity.PrefetchPathShippingMethod.WithInclusions(ShippingMethodFields.Description));

            // The projection and the merge loop both run inside this block, before the adapter is
            // disposed.
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                IQueryable<Customer> customers = adapter.FetchQueryEntity(customerSellingDetailsQuery)
                    .Select<CustomerSellingDetailEntity, Customer>(_customerSellingDetails =>
                        new Customer()
                        {
                            Id = _customerSellingDetails.CustomerId.ToString(CultureInfo.InvariantCulture),
                            ABN = _customerSellingDetails.Abnnumber,
                            ABNBranch = _customerSellingDetails.Abnbranch,
                            PriceLevelId = _customerSellingDetails.PriceLevel.Maybe(t => t.Name),
                            CreditLimit = _customerSellingDetails.CreditLimit,
                            OnHold = _customerSellingDetails.IsOnHold,
                            VolumeDiscount = _customerSellingDetails.VolumeDiscount,
                            IncomeAccountId = _customerSellingDetails.Account.Maybe(t => t.ToAccountId()),
                            UseCustomerTaxCode = _customerSellingDetails.UseCustomerTaxCode,
                            Memo = _customerSellingDetails.Memo,
                            SaleLayoutId = (InvoiceLayoutType)_customerSellingDetails.InvoiceLayoutType,
                            HourlyBillingRate = _customerSellingDetails.BillingRate,
                            PrintedForm = _customerSellingDetails.PrintedForm,
                            SaleComment = _customerSellingDetails.Comment.Maybe(t => t.Description),
                            ShippingMethod = _customerSellingDetails.ShippingMethod.Maybe(t => t.Description),
                            TaxIdNumber = _customerSellingDetails.TaxIdNumber,
                            TermsId = null,
                            SalesPersonId = null,
                            TaxCodeId = _customerSellingDetails.TaxCode.Maybe(t => t.Code),
                            FreightTaxCodeId = _customerSellingDetails.TaxCodeUsingFreight.Maybe(t => t.Code),
                        }
                        ).AsQueryable();
                foreach (Customer customer in customers)
                {
                    // Matching is by string Id. If more than one base entity had the same Id,
                    // SingleOrDefault would throw. Entities with no selling-detail row keep the Id
                    // given by the base query.
                    Customer apiEntity = apiEntities.SingleOrDefault(a => a.Id == customer.Id);
                    if (apiEntity != null)
                    {
                        // Once a match is found, the Id is replaced by the entered Id. The entity
                        // therefore exposes the user-entered identifier, not the database key used
                        // for matching.
                        apiEntity.Id = apiEntity.EnteredId;
                        // ABN and ABN branch are copied only for company files in the AU
                        // compliance region. In other regions, whatever the base query set is
                        // kept.
                        if (accountRightCompanyFile.CompanyFile.ProductProfile.ComplianceRegion == VALNEVIK.Huxley.API.Configuration.ComplianceRegion.AU)
                        {
                            apiEntity.ABN = customer.ABN;
                            apiEntity.ABNBranch = customer.ABNBranch;
                        }
                        apiEntity.PriceLevelId = customer.PriceLevelId;
                        apiEntity.CreditLimit = customer.CreditLimit;
                        apiEntity.OnHold = customer.OnHold;
                        apiEntity.VolumeDiscount = customer.VolumeDiscount;
                        apiEntity.IncomeAccountId = customer.IncomeAccountId;
                        apiEntity.UseCustomerTaxCode = customer.UseCustomerTaxCode;
                        apiEntity.Memo = customer.Memo;
                        apiEntity.SaleLayoutId = customer.SaleLayoutId;
                        apiEntity.HourlyBillingRate = customer.HourlyBillingRate;
                        apiEntity.PrintedForm = customer.PrintedForm;
                        apiEntity.SaleComment = customer.SaleComment;
                        apiEntity.ShippingMethod = customer.ShippingMethod;
                        apiEntity.TaxCodeId = customer.TaxCodeId;
                        apiEntity.FreightTaxCodeId = customer.FreightTaxCodeId;
                        apiEntity.TaxIdNumber = customer.TaxIdNumber;
                    }
                }
            }

            // Returns the list from the base query, with each matched entity updated in place.
            return apiEntities.AsQueryable();
        }
    }
}
