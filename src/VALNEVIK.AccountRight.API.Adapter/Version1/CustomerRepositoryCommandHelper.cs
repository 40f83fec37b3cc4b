using System;

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    /// <summary>
    /// The customer repository command helper.
    /// </summary>
    public class CustomerRepositoryCommandHelper : CommandHelperBase<ICard, Customer, ICardService>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerRepositoryCommandHelper"/> class.
        /// </summary>
        /// <param name="requestLogWriter">
        /// The RequestLogWriter.
        /// </param>
        public CustomerRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Maps the huxley aggregate.
        /// </summary>
        /// <param name="companyFile">
        /// The company file.
        /// </param>
        /// <param name="apiEntity">
        /// The api entity.
        /// </param>
        /// <param name="huxleyAggregate">
        /// The huxley aggregate.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        /// <returns>
        /// Huxley aggregate.
        /// </returns>
        public override ICard MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Customer apiEntity,
            ICard huxleyAggregate, params object[] args)
        {
            var taxcodeLookup = new TaxCodeLookup(companyFile);
            // The mapped aggregate is cast to ICustomer, so it must be a customer card.
            // InsertInternal guarantees this for inserts by creating the card with GetNewCustomer.
            var customerEntity = (ICustomer)apiEntity.MapAggregate(companyFile, huxleyAggregate);

            // A blank or whitespace id clears the tax code by storing 0. Any other id is resolved
            // through the lookup, and its internal Id is stored.
            if (string.IsNullOrWhiteSpace(apiEntity.TaxCodeId))
            {
                customerEntity.SellingDetails.TaxCodeId = 0;
            }
            else
            {
                var taxCode = taxcodeLookup.GetTaxCode<Customer>(apiEntity.TaxCodeId, a => a.TaxCodeId);
                customerEntity.SellingDetails.TaxCodeId = taxCode.Id;
            }

            // Freight tax code follows the same rule: blank becomes 0, otherwise it is resolved to
            // its Id.
            if (string.IsNullOrWhiteSpace(apiEntity.FreightTaxCodeId))
            {
                customerEntity.SellingDetails.FreightTaxCodeId = 0;
            }
            else
            {
                var freightTaxCode = taxcodeLookup.GetTaxCode<Customer>(apiEntity.FreightTaxCodeId, a => a.FreightTaxCodeId);
                customerEntity.SellingDetails.FreightTaxCodeId = freightTaxCode.Id;
            }

            // ABN values are written only for the au region; in other regions the aggregate's
            // existing ABN is left unchanged.
            if (companyFile.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.au)
            {
                customerEntity.SellingDetails.ABN.Number = apiEntity.ABN;
                customerEntity.SellingDetails.ABN.Branch = apiEntity.ABNBranch;
            }

            // These selling details are copied on every call, so they replace whatever the
            // aggregate held, even when the request leaves them unset.
            customerEntity.SellingDetails.CreditLimit.Value = apiEntity.CreditLimit;
            customerEntity.SellingDetails.IsOnHold = apiEntity.OnHold;
            customerEntity.SellingDetails.VolumeDiscountRate = apiEntity.VolumeDiscount;
            customerEntity.SellingDetails.UseCustomerTaxCode = apiEntity.UseCustomerTaxCode;
            customerEntity.SellingDetails.Memo = apiEntity.Memo;
            customerEntity.SellingDetails.InvoiceLayout = apiEntity.SaleLayoutId;
            customerEntity.SellingDetails.BillingRate.Value = apiEntity.HourlyBillingRate;
            customerEntity.SellingDetails.PrintedForm = apiEntity.PrintedForm;
            customerEntity.SellingDetails.TaxIdNumber = apiEntity.TaxIdNumber;

            return customerEntity;
        }

        /// <summary>
        /// Gets the id from aggregate.
        /// </summary>
        /// <param name="huxleyAggregate">
        /// The huxley aggregate.
        /// </param>
        /// <returns>
        /// Id from Aggregate.
        /// </returns>
        protected override string GetIdFromAggregate(ICard huxleyAggregate)
        {
            return huxleyAggregate.Identifier;
        }

        /// <summary>
        /// The insert internal.
        /// </summary>
        /// <param name="companyFile">
        /// The company file.
        /// </param>
        /// <param name="accountRightCompanyFile">
        /// The account right company file.
        /// </param>
        /// <param name="apiEntity">
        /// The api entity.
        /// </param>
        /// <param name="getEntityFromSurrogateKeyFunc">
        /// The get entity from surrogate key func.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        /// <returns>
        /// Customer Api Entities.
        /// </returns>
        public override Customer InsertInternal(IApiCompanyFile companyFile,
            ApiCompanyFile accountRightCompanyFile, Customer apiEntity,
            Func<IApiCompanyFile, string, Customer> getEntityFromSurrogateKeyFunc, Func<ICardService, ICard> newItemFactory = null, params object[] args)
        {
            // The caller's newItemFactory is ignored; new items always start from GetNewCustomer,
            // so the ICustomer cast in the mapping holds.
            return base.InsertInternal(companyFile, accountRightCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc, a => a.GetNewCustomer(), args);
        }
    }
}
