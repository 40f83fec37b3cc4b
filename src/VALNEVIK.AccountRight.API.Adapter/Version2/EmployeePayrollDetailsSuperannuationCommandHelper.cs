/*
 * Maps the superannuation part of an API employee payroll details entity onto an internal payroll
 * aggregate. EmployeePayrollDetailsDataContext turns a company file and command context into
 * lookup delegates that callers invoke by UID, each wrapped with Memoize. Map sets the fund id and
 * membership number and then rebuilds the superannuation lines. It first removes every
 * superannuation line from StandardPay and then adds one line per category in the request, reusing
 * a prior line with the same payroll category id or creating one through the service. Every
 * superannuation category UID in the request must be a key of payrollCategoriesMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Holds lookup delegates bound to one company file; the lambdas capture cf and commandContext,
    /// so no lookup runs until a delegate is invoked.
    /// </summary>
    public class EmployeePayrollDetailsDataContext
    {
        public Func<int?> GetDefaultWagesExpenseAccountId { get; private set; }
        public Func<Guid, int?> GetClassificationByUid { get; private set; }
        public Func<Guid, int?> GetTaxTableIdByUid { get; private set; }
        public Func<Guid, int?> GetSuperFundIdByUid { get; private set; }

        public Func<Guid[], IDictionary<Guid, Common.ILookup>> GetAccountsMap { get; private set; }
        public Func<Guid[], IDictionary<Guid, Common.IPayrollCategoryLookup>> GetPayrollCategoryMap { get; private set; }

        public EmployeePayrollDetailsDataContext(Common.ApiCompanyFile cf, Common.ICommandContext commandContext)
        {
            GetDefaultWagesExpenseAccountId = new Func<int?>(() => commandContext.DefaultAccountHelper.GetWagesExpenseAccountId(cf)).Memoize();
            GetClassificationByUid = new Func<Guid, int?>(a => commandContext.SurrogateKeyHelper.GetEmploymentClassificationIdByUid(cf, a)).Memoize();
            GetTaxTableIdByUid = new Func<Guid, int?>(a => commandContext.SurrogateKeyHelper.GetTaxTableIdByUid(cf, a)).Memoize();
            GetSuperFundIdByUid = new Func<Guid, int?>(a => commandContext.SurrogateKeyHelper.GetSuperFundId(cf, a)).Memoize();

            GetAccountsMap = new Func<Guid[], IDictionary<Guid, Common.ILookup>>(a => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(cf, a)).Memoize();
            GetPayrollCategoryMap = new Func<Guid[], IDictionary<Guid, Common.IPayrollCategoryLookup>>(a => commandContext.SurrogateKeyHelper.GetPayrollCategoryKeysMap(cf, a)).Memoize();
        }
    }

    internal class EmployeePayrollDetailsSuperannuationCommandHelper : IEmployeePayrollDetailsSuperannuationCommandHelper
    {
        /// <summary>
        /// OfType filters by runtime type and skips nulls; a line implementing more than one of the
        /// requested interfaces would land in each matching array.
        /// </summary>
        private T[] GetLines<T>(IEnumerable<IEmployeePayrollDetailsLineBase> standardPay)
        {
            return standardPay.OfType<T>().ToArray();
        }

        public void Map(EmployeePayrollDetails apiEntity, Huxley.API.Entities.IEmployeePayrollDetails huxleyAggregate, EmployeePayrollDetailsDataContext dataContext,
            IDictionary<Guid, Common.IPayrollCategoryLookup> payrollCategoriesMap, IEmployeePayrollDetailsService service)
        {
            // Maybe short-circuits: a null Superannuation or null SuperannuationFund gives a null
            // fund id without calling the lookup; otherwise the fund UID is resolved to an id,
            // which may itself be null.
            huxleyAggregate.SuperannuationFundId = apiEntity.Superannuation.Maybe(t => t.SuperannuationFund, (SuperannuationFundLink)null).Maybe(t => dataContext.GetSuperFundIdByUid(t.UID), (int?)null);
            huxleyAggregate.SuperannuationFundMembershipNumber = apiEntity.Superannuation.Maybe(t => t.EmployeeMembershipNumber, (string)null);

            MapSuperannuationLines(apiEntity, huxleyAggregate, payrollCategoriesMap, service);
        }

        private void MapSuperannuationLines(EmployeePayrollDetails apiEntity, Huxley.API.Entities.IEmployeePayrollDetails huxleyAggregate, IDictionary<Guid, Common.IPayrollCategoryLookup> payrollCategoriesMap, IEmployeePayrollDetailsService service)
        {
            var standardPayLines = huxleyAggregate.StandardPay;

            // These arrays are materialized before StandardPay is cleared, so they still hold the
            // old lines that the Get*Line helpers search for reuse.
            var superDeductionAfterTaxLines = GetLines<IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine>(standardPayLines);
            var superDeductionBeforeTaxLines = GetLines<IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine>(standardPayLines);
            var superExpenseLines = GetLines<IEmployeePayrollDetailsSuperannuationExpenseLine>(standardPayLines);

            var superUserDefinedDeductionAfterTaxLines = GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine>(standardPayLines);
            var superUserDefinedDeductionBeforeTaxLines = GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine>(standardPayLines);
            var superUserDefinedExpenseLines = GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine>(standardPayLines);


            // Concat is lazy, so each Contains call below walks all six arrays; cost grows with
            // the number of lines times the number of superannuation lines.
            var allSuperLines = Enumerable.Empty<IEmployeePayrollDetailsLineBase>()
                .Concat(superDeductionAfterTaxLines)
                .Concat(superDeductionBeforeTaxLines)
                .Concat(superExpenseLines)
                .Concat(superUserDefinedDeductionAfterTaxLines)
                .Concat(superUserDefinedDeductionBeforeTaxLines)
                .Concat(superUserDefinedExpenseLines);

            // ToArray is needed because Where is lazy over standardPayLines; without it the Clear
            // below would empty the source before the filter ran.
            var nonSuperLines = standardPayLines.Where(t => !allSuperLines.Contains(t)).ToArray();
            
            // Clearing and re-adding keeps the same collection instance and keeps
            // non-superannuation lines in their original order ahead of the rebuilt superannuation
            // lines.
            standardPayLines.Clear();

            nonSuperLines.ForEach(standardPayLines.Add);


            // With no superannuation section or a null category list, the aggregate ends with all
            // superannuation lines removed and none added.
            if (apiEntity.Superannuation == null || apiEntity.Superannuation.SuperannuationCategories == null)
                return;

            foreach (var sc in apiEntity.Superannuation.SuperannuationCategories)
            {
                IEmployeePayrollDetailsLineBase lineToAdd = null;

                // The indexer throws KeyNotFoundException if a requested UID is missing from
                // payrollCategoriesMap.
                var superCategory = payrollCategoriesMap[sc.UID];

                // A category whose calculation basis is Amount uses the user-defined line variant;
                // a null or other basis uses the standard variant.
                var isUserDefinedSuperCategory = superCategory.CalculationBasis.HasValue && superCategory.CalculationBasis.Value == PayrollCalculationBasis.Amount;

                // A category of any other type leaves lineToAdd null and is skipped.
                if (superCategory.Type == PayrollCategoryType.SuperannuationDeductionAfterTax)
                    lineToAdd = GetSuperDeductionAfterTaxLine(service, superDeductionAfterTaxLines, superCategory, superUserDefinedDeductionAfterTaxLines, isUserDefinedSuperCategory);
                else if (superCategory.Type == PayrollCategoryType.SuperannuationDeductionBeforeTax)
                    lineToAdd = GetSuperDeductionBeforeTaxLine(service, superDeductionBeforeTaxLines, superCategory, superUserDefinedDeductionBeforeTaxLines, isUserDefinedSuperCategory);
                else if (superCategory.Type == PayrollCategoryType.SuperannuationExpense)
                    lineToAdd = GetSuperExpenseLine(service, superExpenseLines, superCategory, superUserDefinedExpenseLines, isUserDefinedSuperCategory);

                // A UID listed twice in the request adds the same reused line twice, or two fresh
                // lines if none existed, since the helpers search only the pre-clear arrays.
                if (lineToAdd != null)
                    huxleyAggregate.StandardPay.Add(lineToAdd);
            }
        }

        /// <summary>
        /// Reuses the prior expense line for this category id so its other values survive; for
        /// example, with category Id 7 and basis Amount, an old user-defined expense line with
        /// category id 7 is returned unchanged. Otherwise a new line is made and tagged with the
        /// id.
        /// </summary>
        private static IEmployeePayrollDetailsLineBase GetSuperExpenseLine(IEmployeePayrollDetailsService service, IEnumerable<IEmployeePayrollDetailsSuperannuationExpenseLine> superExpenseLines, Common.IPayrollCategoryLookup superCategory, IEnumerable<IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine> superUserDefinedExpenseLines, bool isUserDefinedSuperCategory)
        {
            IEmployeePayrollDetailsLineBase lineToAdd;

            if (isUserDefinedSuperCategory)
            {
                // SingleOrDefault throws InvalidOperationException if two prior lines share this
                // category id.
                lineToAdd = superUserDefinedExpenseLines
                    .SingleOrDefault(t => t.SuperannuationExpensePayrollCategoryId == superCategory.Id);

                if (lineToAdd == null)
                {
                    // The service result is typed as the base interface, so it is cast to set the
                    // category id; the cast assumes the service returns the user-defined expense
                    // type.
                    lineToAdd = service.GetNewUserDefinedSuperannuationExpenseLine();
                    ((IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine)lineToAdd).SuperannuationExpensePayrollCategoryId = superCategory.Id;
                }
            }
            else
            {
                // Standard and user-defined lines are searched separately. If a category's basis
                // changes between Amount and another basis, its old line is not found and a new
                // one of the other type is created.
                lineToAdd = superExpenseLines
                    .SingleOrDefault(t => t.SuperannuationExpensePayrollCategoryId == superCategory.Id);

                if (lineToAdd == null)
                {
                    lineToAdd = service.GetNewSuperannuationExpenseLine();
                    ((IEmployeePayrollDetailsSuperannuationExpenseLine)lineToAdd).SuperannuationExpensePayrollCategoryId = superCategory.Id;
                }
            }
            return lineToAdd;
        }

        /// <summary>
        /// Applies the same reuse-or-create rule as GetSuperExpenseLine to before-tax deduction
        /// lines, matching on the before-tax deduction category id.
        /// </summary>
        private static IEmployeePayrollDetailsLineBase GetSuperDeductionBeforeTaxLine(IEmployeePayrollDetailsService service, IEnumerable<IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine> superBeforeTaxLines, Common.IPayrollCategoryLookup superCategory, IEnumerable<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine> superUserDefinedBeforeTaxLines, bool isUserDefinedSuperCategory)
        {
            IEmployeePayrollDetailsLineBase lineToAdd;
            
            if (isUserDefinedSuperCategory)
            {
                lineToAdd = superUserDefinedBeforeTaxLines
                    .SingleOrDefault(t => t.SuperannuationDeductionBeforeTaxPayrollCategoryId == superCategory.Id);

                if (lineToAdd == null)
                {
                    lineToAdd = service.GetNewUserDefinedSuperannuationDeductionBeforeTaxLine();
                    ((IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine)lineToAdd).SuperannuationDeductionBeforeTaxPayrollCategoryId = superCategory.Id;
                }
            }
            else
            {
                lineToAdd = superBeforeTaxLines
                    .SingleOrDefault(t => t.SuperannuationDeductionBeforeTaxPayrollCategoryId == superCategory.Id);

                if (lineToAdd == null)
                {
                    lineToAdd = service.GetNewSuperannuationDeductionBeforeTaxLine();
                    ((IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine)lineToAdd).SuperannuationDeductionBeforeTaxPayrollCategoryId = superCategory.Id;
                }
            }
            return lineToAdd;
        }


        /// <summary>
        /// Applies the same reuse-or-create rule to after-tax deduction lines, matching on the
        /// after-tax deduction category id; a duplicate id among the prior lines makes
        /// SingleOrDefault throw.
        /// </summary>
        private static IEmployeePayrollDetailsLineBase GetSuperDeductionAfterTaxLine(IEmployeePayrollDetailsService service, IEnumerable<IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine> superAfterTaxLines, Common.IPayrollCategoryLookup superCategory, IEnumerable<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine> superUserDefinedAfterTaxLines, bool isUserDefinedSuperCategory)
        {
            IEmployeePayrollDetailsLineBase lineToAdd;
            
            if (isUserDefinedSuperCategory)
            {
                lineToAdd = superUserDefinedAfterTaxLines
                    .SingleOrDefault(t => t.SuperannuationDeductionAfterTaxPayrollCategoryId == superCategory.Id);

                if (lineToAdd == null)
                {
                    lineToAdd = service.GetNewUserDefinedSuperannuationDeductionAfterTaxLine();
                    ((IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine)lineToAdd).SuperannuationDeductionAfterTaxPayrollCategoryId = superCategory.Id;
                }
            }
            else
            {
                lineToAdd = superAfterTaxLines
                    .SingleOrDefault(t => t.SuperannuationDeductionAfterTaxPayrollCategoryId == superCategory.Id);

                if (lineToAdd == null)
                {
                    lineToAdd = service.GetNewSuperannuationDeductionAfterTaxLine();
                    ((IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine)lineToAdd).SuperannuationDeductionAfterTaxPayrollCategoryId = superCategory.Id;
                }
            }
            return lineToAdd;
        }
    }
}
