/*
 * Builds the API's supplier list by taking the contact-level suppliers from the base helper and
 * adding buying details that are fetched separately. GetApiEntities first turns the base query
 * into a list. It then queries supplier buying-detail rows, with related tax codes, expense
 * account, comment and shipping method prefetched, and maps each row to a Supplier. Each mapped
 * supplier's fields are copied onto the base entry with the same Id. IsExpectedCardType supplies
 * the predicate that selects supplier cards.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    #region

    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Web.Http.OData.Query;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
    using VALNEVIK.Huxley.Domain.LLBLGen;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using SD.LLBLGen.Pro.QuerySpec.Expressions;

    #endregion

    /// <summary>
    /// Supplier-specific query helper: the contact query comes from the base class, and this class
    /// adds the card-type test and the buying-detail merge.
    /// </summary>
    internal class SupplierRepositoryQueryHelper : ContactRepositoryQueryHelper<Supplier>
    {
        #region Constructors and Destructors

        public SupplierRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        #endregion
        #region Methods

        /// <summary>
        /// Constructs an expression denoting the test for the expected card type
        /// </summary>
        /// <returns>
        /// A predicate expression denoting the test for the expected card type
        /// </returns>
        public override IPredicate IsExpectedCardType()
        {
            // Matches only cards whose type column equals the supplier card type, wherever the
            // predicate is applied.
            return CardFields.CardType == CardType.Supplier;
        }


        /// <summary>
        /// Gets the api entities.
        /// </summary>
        /// <returns>
        /// A query that returns a collection of api entities
        /// </returns>
        public override IQueryable<Supplier> GetApiEntities(
            ApiCompanyFile accountRightCompanyFile,
            ODataQueryOptions options,
            IPredicate businessEventFilter = null)
        {
            // The base results are turned into a list so that the loop below edits the same
            // objects that are returned at the end.
            var oDataList = base.GetApiEntities(accountRightCompanyFile, options, businessEventFilter).ToList();

            // The query has no Where clause, so it reads buying details for every supplier in the
            // company file. Rows with no matching base entry are ignored in the loop below. Only
            // the listed columns are fetched, and the prefetch paths load just the code, number or
            // description columns that the mapping reads from related entities.
            var query = new QueryFactory().SupplierBuyingDetail
                .Include(
                    SupplierBuyingDetailFields.SupplierId,
                    SupplierBuyingDetailFields.Abnnumber,
                    SupplierBuyingDetailFields.Abnbranch,
                    SupplierBuyingDetailFields.BillingRate,
                    SupplierBuyingDetailFields.CreditLimit,
                    SupplierBuyingDetailFields.VolumeDiscount,
                    SupplierBuyingDetailFields.ExpenseAccountId,
                    SupplierBuyingDetailFields.UseSupplierTaxCode,
                    SupplierBuyingDetailFields.Memo,
                    SupplierBuyingDetailFields.PurchaseLayoutType,
                    SupplierBuyingDetailFields.BillingRate,
                    SupplierBuyingDetailFields.PrintedForm,
                    SupplierBuyingDetailFields.TaxIdNumber,
                    SupplierBuyingDetailFields.CostPerHour,
                    SupplierBuyingDetailFields.IsReportable)
                .WithPath(SupplierBuyingDetailEntity.PrefetchPathTaxCode.WithInclusions(TaxCodeFields.Code))
                .WithPath(SupplierBuyingDetailEntity.PrefetchPathTaxCodeUsingFreight.WithInclusions(TaxCodeFields.Code))
                .WithPath(
                    SupplierBuyingDetailEntity.PrefetchPathAccount.WithInclusions(AccountFields.AcctType, AccountFields.AccountNumber))
                .WithPath(SupplierBuyingDetailEntity.PrefetchPathComment.WithInclusions(CommentFields.Description))
                .WithPath(SupplierBuyingDetailEntity.PrefetchPathShippingMethod.WithInclusions(ShippingMethodFields.Description));

            IQueryable<Supplier> result;
            // The adapter is bound to this company file and is disposed when the using block ends.
            using (var apiAdapter = new ApiAdapter(accountRightCompanyFile))
            {
                result = apiAdapter.FetchQueryEntity(query)
                    .Select(
                        _supplierBuyingDetails =>
                            {
                                var apiEntity = new Supplier();

                                // The supplier record id is written as an invariant-culture
                                // string, for example 42 becomes "42", so it can be compared with
                                // the base entries' Id values below.
                                apiEntity.Id = _supplierBuyingDetails.SupplierId.ToString(CultureInfo.InvariantCulture);
                                apiEntity.ABN = _supplierBuyingDetails.Abnnumber;
                                apiEntity.ABNBranch = _supplierBuyingDetails.Abnbranch;
                                apiEntity.TaxIdNumber = _supplierBuyingDetails.TaxIdNumber;
                                apiEntity.CreditLimit = _supplierBuyingDetails.CreditLimit;
                                // A missing volume discount becomes 0.
                                apiEntity.VolumeDiscount = _supplierBuyingDetails.VolumeDiscount.GetValueOrDefault();
                                // The expense account id comes from the prefetched Account entity.
                                apiEntity.ExpenseAccountId = _supplierBuyingDetails.Account.Maybe(
                                    t => t.ToAccountId());
                                apiEntity.UseSupplierTaxCode = _supplierBuyingDetails.UseSupplierTaxCode;
                                apiEntity.Memo = _supplierBuyingDetails.Memo;
                                // The stored numeric layout value is cast straight to the contract
                                // enum, with no range check.
                                apiEntity.PurchaseLayoutId = (PurchaseLayoutType)_supplierBuyingDetails.PurchaseLayoutType;
                                apiEntity.HourlyBillingRate = _supplierBuyingDetails.BillingRate;
                                apiEntity.PrintedForm = _supplierBuyingDetails.PrintedForm;
                                // The comment, shipping method and both tax code values come from
                                // the related entities loaded by the prefetch paths.
                                apiEntity.PurchaseComment = _supplierBuyingDetails.Comment.Maybe(t => t.Description);
                                apiEntity.ShippingMethod = _supplierBuyingDetails.ShippingMethod.Maybe(t => t.Description);
                                apiEntity.IsReportable = _supplierBuyingDetails.IsReportable;
                                apiEntity.TaxCodeId = _supplierBuyingDetails.TaxCode.Maybe(t => t.Code);
                                apiEntity.FreightTaxCodeId = _supplierBuyingDetails.TaxCodeUsingFreight.Maybe(t => t.Code);
                                
                                return apiEntity;
                            }).AsQueryable();
            }

            // set the buying details on the matching existing results
            foreach (var recordData in result)
            {
                // Matching is on the record-id string. SingleOrDefault throws if two base entries
                // share an Id, and it returns null when a supplier has no base entry, in which
                // case the row is skipped.
                var oDataResult = oDataList.SingleOrDefault(a => a.Id == recordData.Id);

                if (oDataResult != null)
                {
                    // The record id is replaced with EnteredId only after the match. Base entries
                    // with no buying-detail row keep their record-id Id.
                    oDataResult.Id = oDataResult.EnteredId;

                    // ABN and ABN branch are copied only for company files in the Australian
                    // compliance region. In other regions the base values stay.
                    if (accountRightCompanyFile.CompanyFile.ProductProfile.ComplianceRegion == Huxley.API.Configuration.ComplianceRegion.Australia)
                    {
                        oDataResult.ABN = recordData.ABN;
                        oDataResult.ABNBranch = recordData.ABNBranch;
                    }

                    // These remaining buying-detail fields are copied in every region and replace
                    // the base values.
                    oDataResult.CreditLimit = recordData.CreditLimit;
                    oDataResult.VolumeDiscount = recordData.VolumeDiscount;
                    oDataResult.ExpenseAccountId = recordData.ExpenseAccountId;
                    oDataResult.UseSupplierTaxCode = recordData.UseSupplierTaxCode;
                    oDataResult.Memo = recordData.Memo;
                    oDataResult.PurchaseLayoutId = recordData.PurchaseLayoutId;
                    oDataResult.HourlyBillingRate = recordData.HourlyBillingRate;
                    oDataResult.PrintedForm = recordData.PrintedForm;
                    oDataResult.PurchaseComment = recordData.PurchaseComment;
                    oDataResult.ShippingMethod = recordData.ShippingMethod;
                    oDataResult.IsReportable = recordData.IsReportable;
                    oDataResult.TaxCodeId = recordData.TaxCodeId;
                    oDataResult.FreightTaxCodeId = recordData.FreightTaxCodeId;
                }
            }

            // Returns the edited in-memory list wrapped as a query.
            return oDataList.AsQueryable();
        }

        #endregion
    }
}
