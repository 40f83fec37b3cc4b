namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using System;

    /// <summary>
    /// The supplier repository command helper.
    /// </summary>
    public class SupplierRepositoryCommandHelper : CommandHelperBase<ICard, Supplier, ICardService>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SupplierRepositoryCommandHelper"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public SupplierRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Maps an Api entity onto a Huxley aggregate root.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="apiEntity">The api entity.</param>
        /// <param name="huxleyAggregate">The huxley aggregate.</param>
        /// <param name="args">Any other arguments.</param>
        /// <returns>
        /// A <see cref="ICard"/>.
        /// </returns>
        public override ICard MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Supplier apiEntity, ICard huxleyAggregate, params object[] args)
        {
            // Shared card fields are mapped first and the result is treated as a supplier. Every
            // BuyingDetails assignment below writes to that same object.
            var supplier = (ISupplier)apiEntity.MapAggregate(companyFile, huxleyAggregate);

            // One lookup serves both the purchase tax code and the freight tax code.
            var taxRepository = new TaxCodeLookup(companyFile);

            // A null, empty or whitespace code clears the tax code to 0 instead of looking it up.
            if (string.IsNullOrWhiteSpace(apiEntity.TaxCodeId))
            {
                supplier.BuyingDetails.TaxCodeId = 0;
            }
            else
            {
                // A non-blank code must resolve through the lookup, and the stored value is its
                // numeric Id.
                var taxCode = taxRepository.GetTaxCode<Supplier>(apiEntity.TaxCodeId, a => a.TaxCodeId);
                supplier.BuyingDetails.TaxCodeId = taxCode.Id;
            }

            // This follows the same rule as the purchase tax code: blank input gives 0.
            if (string.IsNullOrWhiteSpace(apiEntity.FreightTaxCodeId))
            {
                supplier.BuyingDetails.FreightTaxCodeId = 0;
            }
            else
            {
                var taxCode = taxRepository.GetTaxCode<Supplier>(apiEntity.FreightTaxCodeId, a => a.FreightTaxCodeId);
                supplier.BuyingDetails.FreightTaxCodeId = taxCode.Id;
            }

            var abnValidator = new Common.AbnValidator();

            // The ABN is only mapped for AU company files. In other regions the existing ABN
            // number and branch are left unchanged.
            if (companyFile.CompanyFile.ProductProfile.ComplianceRegion == Huxley.API.Configuration.ComplianceRegion.AU)
            {
                // This branch is taken only when the ABN is non-empty and fails validation. A null
                // or empty ABN goes to the else branch and overwrites both number and branch.
                if (!abnValidator.IsValidAbn(apiEntity.ABN) && !string.IsNullOrEmpty(apiEntity.ABN))
                {
                    // The rejected number is stored on the supplier before the validator call that
                    // receives the card identifier.
                    supplier.BuyingDetails.ABN.Number = apiEntity.ABN;
                    abnValidator.thrwoExceptionForInvalidSupplierAbn(supplier.Card.Identifier);
                }
                else
                {
                    // Number and branch are copied together, so an empty ABN also clears the
                    // branch.
                    supplier.BuyingDetails.ABN.Number = apiEntity.ABN;
                    supplier.BuyingDetails.ABN.Branch = apiEntity.ABNBranch;
                }
            }

            // The remaining buying details are copied straight across with no lookup or
            // validation.
            supplier.BuyingDetails.CreditLimit.Value = apiEntity.CreditLimit;
            supplier.BuyingDetails.VolumeDiscountRate = apiEntity.VolumeDiscount;
            supplier.BuyingDetails.UseSupplierTaxCode = apiEntity.UseSupplierTaxCode;
            supplier.BuyingDetails.Memo = apiEntity.Memo;
            supplier.BuyingDetails.PurchaseLayout = apiEntity.PurchaseLayoutId;
            supplier.BuyingDetails.BillingRate.Value = apiEntity.HourlyBillingRate;
            supplier.BuyingDetails.PrintedForm = apiEntity.PrintedForm;
            supplier.BuyingDetails.TaxIdNumber = apiEntity.TaxIdNumber;

            return supplier;
        }

        /// <summary>
        /// The get id from aggregate.
        /// </summary>
        /// <param name="huxleyAggregate">
        /// The huxley aggregate.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        protected override string GetIdFromAggregate(ICard huxleyAggregate) => huxleyAggregate.Identifier;

        /// <summary>
        /// The insert.
        /// </summary>
        /// <param name="companyFile">
        /// The company.
        /// </param>
        /// <param name="accountRightCompanyFile">The Company file.</param>
        /// <param name="apiEntity">
        /// The card.
        /// </param>
        /// <param name="getEntityFromSurrogateKeyFunc">
        /// The get entity from surrogate key function.
        /// </param>
        /// <param name="newItemFactory">
        /// A factory method to create a new instance of a card.
        /// </param>
        /// <param name="args">
        /// The dependant arguments.
        /// </param>
        /// <returns>
        /// The inserted <see cref="Supplier"/>.
        /// </returns>
        public override Supplier InsertInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile accountRightCompanyFile,
            Supplier apiEntity,
            Func<IApiCompanyFile, string, Supplier> getEntityFromSurrogateKeyFunc,
            Func<ICardService, ICard> newItemFactory = null,
            params object[] args) =>
            base.InsertInternal(companyFile, accountRightCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc, a => a.GetNewSupplier(), args);
    }
}
