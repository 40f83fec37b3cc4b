/*
 * Builds API records of employee payroll details for a company file. A static constructor
 * registers how OData property paths map to database fields, so filters on the record UID,
 * employee UID or employee display ID become predicates. For the two employee paths it also adds a
 * join to the card table. GetEntities runs several fetches through one adapter, all using the same
 * filter predicate: main rows, payroll category links, a detail-to-category id map, and carry-over
 * and year-to-date entitlement sums for the current payroll year. It then assembles each record in
 * memory by matching on the detail row's RecordID.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class EmployeePayrollDetailsQueryHelperEx : QueryHelperEx<EmployeePayrollDetails>
    {
        /// <summary>
        /// Alias for the joined card table. Both employee mappings use this same name, so their
        /// joins and field references line up.
        /// </summary>
        private const string AliasCard = "alias_card";

        /// <summary>
        /// Written into every returned record's TaxFileNumber in place of any stored value.
        /// </summary>
        private const string Mask = "xxx xxx xxx";

        public EmployeePayrollDetailsQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Runs once per process before first use. It writes into PropertyMapCache, which is shared
        /// and keyed by the full OData property path name.
        /// </summary>
        static EmployeePayrollDetailsQueryHelperEx()
        {
            // The record's own UID maps straight to the detail table's Uid field, with no join
            // function.
            ODataQueryHelper<EmployeePayrollDetails>.PropertyMapCache[ODataQueryHelper<EmployeePayrollDetails>.GetFullODataPropertyPathName<Guid>(i => i.UID)] =
                new PropertyMapEntry(EmployeePayrollDetailFields.Uid, false, false);

            // Employee.UID lives on the card row. The entry carries a join that inner joins Card
            // as alias_card where the card's RecordId equals the detail's EmployeeId, then filters
            // on that card's Uid.
            ODataQueryHelper<EmployeePayrollDetails>.PropertyMapCache[ODataQueryHelper<EmployeePayrollDetails>.GetFullODataPropertyPathName<Guid>(i => i.Employee.UID)] =
                new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCard),
                    new Func<QueryFactory, IJoinOperand, IJoinOperand>((QueryFactory factory, IJoinOperand operand) =>
                        operand.InnerJoin((IJoinOperand)factory.Card.As(AliasCard))
                            .On(CardFields.RecordId.SetObjectAlias(AliasCard) == EmployeePayrollDetailFields.EmployeeId)));

            // Same card join as for Employee.UID, but the filter reads CardIdentifier for
            // DisplayID.
            ODataQueryHelper<EmployeePayrollDetails>.PropertyMapCache[ODataQueryHelper<EmployeePayrollDetails>.GetFullODataPropertyPathName<string>(i => i.Employee.DisplayID)] =
                new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCard),
                    new Func<QueryFactory, IJoinOperand, IJoinOperand>((QueryFactory factory, IJoinOperand operand) =>
                        operand.InnerJoin((IJoinOperand)factory.Card.As(AliasCard))
                            .On(CardFields.RecordId.SetObjectAlias(AliasCard) == EmployeePayrollDetailFields.EmployeeId)));
        }

        /// <summary>
        /// Fetches every input into lists or dictionaries, then returns a deferred Select. The
        /// projection runs when the caller enumerates, after the adapter is disposed, and by then
        /// it only reads those in-memory collections.
        /// </summary>
        protected override IEnumerable<EmployeePayrollDetails> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // Year that scopes the entitlement sums. Maybe supplies the fallback, which is the
            // payroll year computed from today's date for services.
            int currentYear = apiCompanyFile.CreateService<Huxley.API.Services.PayrollAU.IPayrollSettingsService>().
                 GetPayrollSettings().Maybe(t=> t.CurrentYear, DateUtility.GetPayrollYear(DateUtility.TodayForServices()));

            // One adapter serves every fetch below and is disposed when the using block ends.
            using (var adapter = new Common.ApiAdapter(apiCompanyFile))
            {
                // Materialised with ToList so the later projection does not go back to the
                // database.
                var employeePayrollDetailsList = adapter.FetchQuery<EmployeePayrollDetailsDto>(GetEntitiesQuery(filterPredicate)).ToList();

                var payrollCategories = adapter.GetPayrollCategoryLinks();

                // Pairs of detail record id and payroll category id, narrowed by the same filter
                // as the main rows. These pairs say which categories each employee has.
                var employeePayrollDetailsPayrollCategoryIdMap = adapter.FetchQuery<EmployeePayrollDetailsPayrollCategoryMapDto>(GetEmployeePayrollDetailsPayrollCategoryIdMapQuery(filterPredicate)).ToList();


                // All entitlement categories, keyed by id and skipping null links. Every record
                // gets one entitlement entry per category here, whether or not it is assigned to
                // that employee.
                var entitlementPayrollCategories = payrollCategories.
                    Where(t=> t.Value != null && t.Value.Type == Contracts.PayrollCategoryType.Entitlement).
                        ToDictionary(k=> k.Key, v=> v.Value);

                // Carry-over amount per detail record and entitlement category for currentYear.
                var entitlementSummariesForCarryOver = adapter.FetchQuery<EntitlementSummaryCarryOverDto>(GetEntitlementSummariesForCarryOverQuery(filterPredicate, currentYear)).ToList();

                // Year-to-date amount per detail record and entitlement category for currentYear.
                var entitlementSummariesForYearToDate = adapter.FetchQuery<EntitlementSummaryForYearToDateDto>(GetEntitlementSummariesForYearToDateQuery(filterPredicate, currentYear)).ToList();


                // An inner join, so map rows whose category id has no entry in payrollCategories
                // are dropped. Each remaining row keeps the detail id and the full category link,
                // so the projection can filter it by record and category type.
                var employeePayrollDetailsPayrollCategoryList = employeePayrollDetailsPayrollCategoryIdMap.
                    Join(payrollCategories, m => m.PayrollCategoryId, p => p.Key, (m, p) => new { EPDID = m.EmployeePayrollDetailsId, PayrollCategoryID = m.PayrollCategoryId, PayrollCategoryObject = p.Value }).ToList();

                // Wage, superannuation, tax, deduction and employer expense categories all come
                // from the joined list. Each is filtered by this row's RecordID and one category
                // type; TaxCategory takes at most one match.
                return employeePayrollDetailsList.Select(x=> new EmployeePayrollDetails
                {
                    UID = x.UID,
                    Employee = x.Employee.ConvertToCardLink<EmployeeLink>(),
                    DateOfBirth = x.DateOfBirth,
                    StartDate = x.StartDate,
                    Gender = x.Gender.GetGenderMappedType(),
                    TerminationDate = x.TerminationDate,
                    EmploymentBasis = x.EmploymentBasis.GetEmploymentBasisMappedType(),
                    EmploymentCategory = x.EmploymentCategory.GetEmploymentCategoryMappedType(),
                    EmploymentStatus = x.EmploymentStatus.GetEmploymentStatusMappedType(),
                    EmploymentClassification = x.EmploymentClassificationUid != null ? new PayrollEmploymentClassificationLink
                    {
                        UID = (Guid)x.EmploymentClassificationUid,
                        Name = x.EmloymentClassificationName
                    } : null,
                    PaySlipDelivery = x.PaySlipDelivery.GetPaySlipDeliveryMappedType(),
                    PaySlipEmail = x.PaySlipEmail,
                    Wage = new EmployeeWageInfo
                    {
                        PayBasis = x.PayBasis.GetEmploymentPayBasisMappedType(),
                        AnnualSalary = x.AnnualSalary,
                        HourlyRate = x.HourlyRate,
                        PayFrequency = x.PayFrequency.GetPayFrequencyMappedType(),
                        HoursInWeeklyPayPeriod = x.HoursInWeeklyPayPeriod,
                        WagesExpenseAccount = new AccountLink
                        {
                            UID = x.WagesAccountUID,
                            Name = x.WagesAccountName,
                            DisplayID = x.WagesAccountIdentifier
                        },
                        WageCategories = employeePayrollDetailsPayrollCategoryList.Where(y => y.EPDID == x.RecordID && y.PayrollCategoryObject.Type == Contracts.PayrollCategoryType.OtherWages).
                                Select(m => m.PayrollCategoryObject).ToList()
                    },
                    Superannuation = new EmployeeSuperannuationInfo
                    {
                        SuperannuationFund = x.SuperannuationFundUID != null ? new SuperannuationFundLink
                        {
                            UID = (Guid)x.SuperannuationFundUID,
                            Name = x.SuperannuationName
                        } : null,
                        EmployeeMembershipNumber = x.SuperfundEmployeeMembershipNumber,
                        SuperannuationCategories = employeePayrollDetailsPayrollCategoryList.Where(y => y.EPDID == x.RecordID && y.PayrollCategoryObject.Type == Contracts.PayrollCategoryType.SuperannuationExpense).
                                Select(m => m.PayrollCategoryObject).ToList()
                    },
                    Tax = new EmployeeTaxInfo
                    {
                        TaxFileNumber = Mask,
                        WithholdingVariationRate = x.WithholdingVariationRate,
                        TotalRebatesPerYear = x.TotalRebatesPerYear,
                        ExtraTaxPerPay = x.ExtraTaxPerPay,
                        TaxTable =
                           new TaxTableLink
                           {
                               Name = x.TaxTableName,
                               UID = x.TaxTableUid
                           },
                        TaxCategory = employeePayrollDetailsPayrollCategoryList.Where(y => y.EPDID == x.RecordID && y.PayrollCategoryObject.Type == Contracts.PayrollCategoryType.Tax).
                                Select(m => m.PayrollCategoryObject).SingleOrDefault()
                    },
                    Deductions = employeePayrollDetailsPayrollCategoryList.Where(y => y.EPDID == x.RecordID && y.PayrollCategoryObject.Type == Contracts.PayrollCategoryType.Deduction).
                                Select(m => m.PayrollCategoryObject).ToList(),
                    EmployerExpenses = employeePayrollDetailsPayrollCategoryList.Where(y => y.EPDID == x.RecordID && y.PayrollCategoryObject.Type == Contracts.PayrollCategoryType.EmployerExpense).
                                Select(m => m.PayrollCategoryObject).ToList(),
                    TimeBilling = new EmployeeTimeBillingInfo
                    {
                        EmployeeBillingRateExcludingTax = x.BillingRate,
                        CostPerHour = x.CostPerHour
                    },
                    Entitlements = entitlementPayrollCategories.Select(m =>
                             {
                                 // SingleOrDefault gives 0 when no summary row matches this record
                                 // and category, and throws if two rows match the same pair.
                                 var entitlementCarryOver = entitlementSummariesForCarryOver.Where(carryOverMapRecord => carryOverMapRecord.EmployeePayrollDetailsId == x.RecordID
                                 && m.Key == carryOverMapRecord.PayrollCategoryId).Select(s=>s.CarryOver).SingleOrDefault();

                                 var entitlementYearToDate = entitlementSummariesForYearToDate.Where(yearToDateMayRecord => yearToDateMayRecord.EmployeePayrollDetailsId == x.RecordID
                                 && m.Key == yearToDateMayRecord.PayrollCategoryId).Select(s => s.YearToDate).SingleOrDefault();

                                 // Example: a carry-over of 8 and a year to date of 12.5 give a
                                 // total of 20.5. With no summary rows, all three are 0.
                                 var total = entitlementCarryOver + entitlementYearToDate;

                             // IsAssigned matches on the category's UID from the joined list, not
                             // on the dictionary key.
                             return new EmployeeEntitlementInfo
                             {
                                 IsAssigned =  employeePayrollDetailsPayrollCategoryList.Any(y => y.EPDID == x.RecordID && y.PayrollCategoryObject.UID == m.Value.UID),
                                 CarryOver = entitlementCarryOver,
                                 YearToDate = entitlementYearToDate,
                                 Total = total,
                                 EntitlementCategory = m.Value
                             };
                            }).ToList(),
                    OriginCountry = OriginCountryValidator.NormalizeForApiResponse(x.OriginCountry),
                    IncomeStream = x.IncomeStream.GetIncomeStreamMappedType(),
                    RowVersion = x.ChangeCtr.ToLong()
                });
            }
        }

        /// <summary>
        /// Lets the base class fetch one record by filtering the detail table's Uid on the given
        /// id.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return EmployeePayrollDetailFields.Uid == id;
        }

        private class EmployeePayrollDetailsPayrollCategoryMapDto
        {
            public int EmployeePayrollDetailsId { get; set; }
            public int PayrollCategoryId { get; set; }
        }

        private class EntitlementSummaryCarryOverDto
        {
            public int EmployeePayrollDetailsId { get; set; }
            public int PayrollCategoryId { get; set; }
            public decimal CarryOver { get; set; }
        }

        private class EntitlementSummaryForYearToDateDto
        {
            public int EmployeePayrollDetailsId { get; set; }
            public int PayrollCategoryId { get; set; }
            public decimal YearToDate { get; set; }
        }
    }
}
