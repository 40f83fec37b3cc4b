/*
 * Reads activities from the company file and maps them to the API contract. A static constructor
 * registers which database field each filterable API property maps to. GetEntities loads the
 * account and tax-code link tables and the matching activity rows in one adapter session, then
 * builds each Activity from those rows and tables. Single-item reads filter on the UID field.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version1;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class ActivityRepositoryQueryHelperEx : QueryHelperEx<Activity>
    {
        /// <summary>
        /// Runs once for the type and maps the UID, DisplayID and Name property paths to their
        /// database fields, unsorted and unfiltered flags both false.
        /// </summary>
        static ActivityRepositoryQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName(i => i.UID)] = new PropertyMapEntry(ActivityFields.Uid, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.DisplayID)] = new PropertyMapEntry(ActivityFields.Identifier, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Name)] = new PropertyMapEntry(ActivityFields.Name, false, false);
        }

        public ActivityRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {

        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return (ActivityFields.Uid == id);
        }

        protected override IEnumerable<Activity> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, AccountLink> accountLinks;
            Dictionary<int, TaxCodeLinkAndType> taxcodeLinks;
            List<ActivityDto> queryResult;
            // Both link tables are loaded in full before the query, so activity rows can be
            // resolved by id in memory after the adapter is disposed.
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                accountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
                taxcodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(apiAdapter);
                // ToList reads all the rows while the adapter is open; the Select below is
                // deferred, but it touches only these lists and dictionaries.
                queryResult = apiAdapter.FetchQuery<ActivityDto>(ActivityQuery(filterPredicate)).ToList();
            }
            return queryResult.Select(x =>
            {
                // Time activities always report their unit as Hour, whatever UnitDescription
                // holds. Chargeable details are filled only for chargeable rows, and a null
                // account or tax-code id is looked up as key 0. ActivityRateExcludingTax is set
                // only for PerActivity rates and is null otherwise; for example, a CustomerRate
                // row with ActivityRate 50 reports PerCustomer and no amount.
                return new Activity
                {
                    UID = x.UID,
                    RowVersion = x.ChangeCtr.ToLong(),
                    DisplayID = x.DisplayID,
                    Name = x.Name,
                    Description = x.Description,
                    IsActive = x.IsActive,
                    Type =  x.Type.ToActivityType(),
                    UnitOfMeasurement =  x.Type.ToActivityType() == ActivityType.Time ? "Hour" : x.UnitDescription,
                    Status = x.Chargeable ? ActivityStatus.Chargeable : ActivityStatus.NonChargeable,
                    ChargeableDetails = x.Chargeable ? new ChargeableDetails
                    {
                        UseDescriptionOnSales = x.UseDescriptionOnSales,
                        IncomeAccount = accountLinks[x.IncomeAccountId.GetValueOrDefault()],
                        TaxCode = taxcodeLinks[x.TaxCodeId.GetValueOrDefault()].TaxCodeLink,
                        Rate = x.Rate.ToChargeableDetailsRate(),
                        ActivityRateExcludingTax = x.Rate.ToChargeableDetailsRate() == ChargeableDetailsRate.PerActivity ? x.ActivityRate : (decimal?) null
                    } : null,
                    LastModified = x.LastModified
                };
            });
        }
    }
}
