using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Version2 = VALNEVIK.AccountRight.API.Version2;

    /// <summary>
    /// The Repository Query Helper Ex class.
    /// </summary>
    internal partial class PayrollSuperannuationFundRepositoryQueryHelperEx : QueryHelperEx<Version2.Contracts.PayrollSuperannuationFund>
    {
        /// <summary>
        /// Maps each filterable OData path of the contract to its SuperannuationFund column, so a
        /// filter on that property becomes a predicate on the column. RowVersion has no entry here.
        /// </summary>
        static PayrollSuperannuationFundRepositoryQueryHelperEx()
        {
            // Every column is aliased "SF", so any query these predicates are applied to must
            // alias the fund table as "SF". GetSingleEntityPredicate uses the same alias.
            PropertyMapCache[ODataQueryHelper<Version2.Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.UID)] = new PropertyMapEntry(SuperannuationFundFields.Uid.SetObjectAlias("SF"), false, false);
            // The contract's Name is stored in the Description column.
            PropertyMapCache[ODataQueryHelper<Version2.Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.Name)] = new PropertyMapEntry(SuperannuationFundFields.Description.SetObjectAlias("SF"), false, false);
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.EmployerMembershipNumber)] = new PropertyMapEntry(SuperannuationFundFields.EmployerMembershipNumber.SetObjectAlias("SF"), false, false);
            // PhoneNumber is stored in the ContactPhoneNumber column.
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.PhoneNumber)] = new PropertyMapEntry(SuperannuationFundFields.ContactPhoneNumber.SetObjectAlias("SF"), false, false);
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.Website)] = new PropertyMapEntry(SuperannuationFundFields.Website.SetObjectAlias("SF"), false, false);
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.FundType)] = new PropertyMapEntry(SuperannuationFundFields.FundType.SetObjectAlias("SF"), false, false);
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.IsPaySuperFund)] = new PropertyMapEntry(SuperannuationFundFields.IsPaySuperFund.SetObjectAlias("SF"), false, false);
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.SuperProductAbn)] = new PropertyMapEntry(SuperannuationFundFields.SuperProductAbn.SetObjectAlias("SF"), false, false);
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.SuperProductId)] = new PropertyMapEntry(SuperannuationFundFields.SuperProductId.SetObjectAlias("SF"), false, false);
            PropertyMapCache[ODataQueryHelper<Contracts.PayrollSuperannuationFund>.GetFullODataPropertyPathName(i => i.SuperProductName)] = new PropertyMapEntry(SuperannuationFundFields.SuperProductName.SetObjectAlias("SF"), false, false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PayrollSuperannuationFundRepositoryQueryHelperEx"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The instance of RequestLogWriter to be used when logging. Cannot be NULL.</param>
        /// <exception cref="ArgumentNullException">Thrown if the requestLogWriter is NULL.</exception>
        public PayrollSuperannuationFundRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Gets all entities' by querying underlying data source with the provided OData parameters.
        /// </summary>
        /// <param name="apiCompanyFile">The api Company File informatioQn. Cannot be NULL.</param>
        /// <param name="filterPredicate">The OData filter.</param>
        /// <returns>The entities with the matching filter criteria.</returns>
        protected override IEnumerable<Version2.Contracts.PayrollSuperannuationFund> GetEntities(
            ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            IEnumerable<PayrollSuperannuationFundDto> results;

            // The adapter is disposed before the projection below runs, so the projection relies
            // on FetchQuery having already read every row.
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                // The OData filter is applied in the database query. The Select below is deferred
                // and only maps rows that are already fetched; RowVersion comes from ChangeCtr and
                // FundType is returned as text.
                results = apiAdapter.FetchQuery<PayrollSuperannuationFundDto>(PayrollSuperannuationFundsQuery(filterPredicate));
            }

            // Project the DTO into the specific entity.
            return results.Select(sf => new Version2.Contracts.PayrollSuperannuationFund
            {
                UID = sf.UID,
                RowVersion = sf.ChangeCtr.ToLong(),
                Name = sf.Name,
                EmployerMembershipNumber = sf.EmployerMembershipNumber,
                PhoneNumber = sf.PhoneNumber,
                Website = sf.Website,
                FundType = sf.FundType.ToString(),
                IsPaySuperFund = sf.IsPaySuperFund,
                SuperProductAbn = sf.SuperProductAbn,
                SuperProductId = sf.SuperProductId,
                SuperProductName = sf.SuperProductName
            });
        }

        /// <summary>
        /// Gets the predicate to be used for querying a single entity.
        /// </summary>
        /// <param name="id">The id of the entity.</param>
        /// <returns>The predicate to be used for querying the entity.</returns>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
            => SuperannuationFundFields.Uid.SetObjectAlias("SF") == id;
    }
}
