/*
 * Reads activity slips from a company file and turns each fetched row into the ActivitySlip API
 * contract. A static constructor registers how OData property paths map to Huxley fields, so
 * filters on UID and DisplayID reach the right columns. The base QueryHelperEx calls
 * GetSingleEntityPredicate for lookups by id and GetEntities with a filter predicate. GetEntities
 * runs the query in a short-lived ApiAdapter, then projects the rows into contracts with link
 * conversions. ActivityDto is a flat row type with activity fields.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using SD.LLBLGen.Pro.QuerySpec.Adapter;

    public partial class ActivitySlipRepositoryQueryHelperEx : QueryHelperEx<ActivitySlip>
    {
        private const string AliasProvider = "AliasProvider";
        private const string AliasCustomer = "AliasCustomer";

        /// <summary>
        /// Runs once per type, before any instance is used, so the overrides are in
        /// PropertyMapCache before the first query translates an OData path.
        /// </summary>
        static ActivitySlipRepositoryQueryHelperEx()
        {
            // All mappings between Huxley fields and API properties must be manually specified here to override the automatic convention
            PropertyMapCache[GetFullODataPropertyPathName((ActivitySlip i) => i.UID)] = new PropertyMapEntry(ActivitySlipFields.Uid);
            // DisplayID maps to the Identifier field, matching the command helper, which writes
            // DisplayID into Identifier.
            PropertyMapCache[GetFullODataPropertyPathName((ActivitySlip i) => i.DisplayID)] = new PropertyMapEntry(ActivitySlipFields.Identifier);
        }

        public ActivitySlipRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Builds an LLBLGen predicate that matches the slip whose Uid field equals the requested
        /// id.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return ActivitySlipFields.Uid == id;
        }

        protected override IEnumerable<ActivitySlip> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<ActivitySlipDto> activitySlips;

            // The adapter is opened per call and disposed at the end of the block, so ToList pulls
            // all rows in before the connection closes.
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                var query = this.ActivitySlipsQuery(filterPredicate);
                activitySlips = apiAdapter.FetchQuery(query).ToList();
            }

            // Select is deferred: each ActivitySlip is built only as the caller enumerates, from
            // the list already in memory.
            return activitySlips.Select(x => new ActivitySlip
            {
                // Base...
                UID = x.UID ?? default(Guid),
                RowVersion = x.ChangeCtr.ToLong(),

                DisplayID = x.DisplayID,
                Date = x.Date,
                Activity = x.Activity.ConvertToActivityLink(),
                Customer = x.Customer.ConvertToCardLink<CustomerLink>(),
                Provider = x.Provider.ConvertToContactLink(),
                Job = x.Job.ConvertToJobLink(),
                UnitCount = x.UnitCount,
                Rate = x.Rate,
                Notes = x.Notes,
                AdjustmentCount = x.AdjustmentCount,
                AdjustmentAmount = x.AdjustmentAmount,
                AlreadyBilledCount = x.AlreadyBilledCount,
                AlreadyBilledAmount = x.AlreadyBilledAmount,
                StartStopDescription = x.StartStopDescription,
                StartTime = x.StartTime,
                EndTime = x.EndTime,
                ElapsedTime = x.ElapsedTime,
                HourlySalaryPayrollCategory = x.PayrollCategoryUID.ConvertToPayrollCategoryLink(x.PayrollCategoryName, x.PayrollCategoryType),
                PaidToEmployeeAmount = x.PaidToEmployeeAmount,
                LastModified = x.LastModified
            });
        }

    }

    /// <summary>
    /// Flat data holder for one activity row, with ids, flags, rate settings and the ChangeCtr
    /// bytes; it has no behaviour of its own.
    /// </summary>
    public class ActivityDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Name { get; set; }
        public string DisplayID { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public VALNEVIK.Huxley.API.Entities.TimeBilling.ActivityUnit Type { get; set; }
        public string UnitDescription { get; set; }
        public bool Chargeable { get; set; }
        public bool UseDescriptionOnSales { get; set; }
        public int? IncomeAccountId { get; set; }
        public int? TaxCodeId { get; set; }
        public VALNEVIK.Huxley.API.Entities.TimeBilling.ActivityRateSource Rate { get; set; }
        public decimal ActivityRate { get; set; }
        public DateTime LastModified { get; set; }

    }
}
