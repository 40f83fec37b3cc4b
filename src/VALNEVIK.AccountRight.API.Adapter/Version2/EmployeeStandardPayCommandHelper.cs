/*
 * Copies an incoming employee standard pay request onto an existing employee payroll details
 * aggregate, after validating the request against the aggregate. MapApiEntityToHuxleyAggregate
 * first stores a DependentData in _data, holding lookups for the request's payroll categories,
 * category and jobs. Validate and ValidatePayrollCategories read that field, so they depend on
 * MapApiEntityToHuxleyAggregate having set it. When validation passes, the header fields are set
 * and MapDetailsLines matches each standard pay line of the aggregate to the request line with the
 * same payroll category UID, then copies hours, amounts and job ids across.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Utilities;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// A helper class for map Employee Standard Pay ApiEntity to Huxley aggregate.
    /// </summary>
    public partial class EmployeeStandardPayCommandHelper : CommandHelperBase2<IEmployeePayrollDetails, Contracts.EmployeeStandardPay, IEmployeePayrollDetailsService, ICommandContext>
    {
        /// <summary>
        /// Per-call lookups, replaced at the start of every MapApiEntityToHuxleyAggregate call, so
        /// one helper instance carries only the state of its latest call.
        /// </summary>
        private DependentData _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmployeeStandardPayCommandHelper" /> class.
        /// </summary>
        /// <param name="requestLogWriter">Request Log Writer.</param>
        /// <param name="commandContext">Command Context.</param>
        public EmployeeStandardPayCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Map Employee Standard Pay ApiEntity to Huxley aggregate.
        /// </summary>
        /// <param name="apiCompanyFile">Api Company File</param>
        /// <param name="apiEntity">ApiEntity</param>
        /// <param name="huxleyAggregate">Huxley aggregate</param>
        /// <param name="args">Additional Arguments</param>
        /// <returns>Huxley aggregate</returns>
        public override IEmployeePayrollDetails MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, Contracts.EmployeeStandardPay apiEntity, IEmployeePayrollDetails huxleyAggregate, params object[] args)
        {
            // This must run before Validate and MapDetailsLines, since both resolve categories and
            // jobs through _data.
            this._data = new DependentData(this.CommandContext, apiCompanyFile, apiEntity);

            // Validate can throw on its own when payroll categories are missing; any other
            // problems come back as a list and are thrown together below, so the aggregate is not
            // modified unless every check passes.
            var validationResults = this.Validate(apiEntity, huxleyAggregate);
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            // The category id comes from the same lookup that validation already checked, so an
            // unknown category has already failed at this point.
            huxleyAggregate.CategoryId = this._data.GetCategoryId();
            huxleyAggregate.Memo = apiEntity.Memo;
            // The client's RowVersion is converted to bytes and stored as the aggregate's change
            // counter.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();

            // Without standard pay lines there is nothing to match request lines against, so only
            // the header fields are updated.
            if (huxleyAggregate.StandardPay != null)
            {
                this.MapDetailsLines(apiEntity.PayrollCategories, huxleyAggregate);
            }

            return huxleyAggregate;
        }

        /// <summary>
        /// Walks the aggregate's existing standard pay lines by kind and updates them in place; it
        /// never adds or removes lines. Each line's int category id is turned into a category
        /// through the id map, and the request line carrying that category's UID supplies the
        /// values. The indexer and First both throw when nothing matches, so this relies on
        /// validation having passed.
        /// </summary>
        private void MapDetailsLines(IEnumerable<Contracts.EmployeePayrollDetailsLine> lines, IEmployeePayrollDetails huxleyAggregate)
        {
            // One variable is shared by every lambda below and is overwritten on each iteration,
            // so it only holds the category of the line being processed.
            IPayrollCategoryLookup category;

            var standardPay = huxleyAggregate.StandardPay;
            // OfType filters by runtime interface, so a line implementing more than one of these
            // interfaces is returned by each matching call and updated by each matching loop.
            var hourlyWagesLines = this.GetLines<IEmployeePayrollDetailsHourlyWagesLine>(standardPay);
            var entitlementLinesTiedToWage = this.GetLines<IEmployeePayrollDetailsUserDefinedEntitlementLine>(standardPay);
            var genericLines = this.GetLines<IEmployeePayrollDetailsLine>(standardPay);
            var deductionLines = this.GetLines<IEmployeePayrollDetailsUserDefinedDeductionLine>(standardPay);
            var superannuationDeductionAfterTaxLines = this.GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine>(standardPay);
            var superannuationDeductionBeforeTaxLines = this.GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine>(standardPay);
            var superannuationExpenseLines = this.GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine>(standardPay);
            var deductionLinesForSystemCases = this.GetLines<IEmployeePayrollDetailsDeductionLine>(standardPay);
            var taxLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsTaxLine>(standardPay);
            var expenseLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsExpenseLine>(standardPay);
            var superannuationExpenseLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsSuperannuationExpenseLine>(standardPay);
            var superannuationDeductionBeforeTaxLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine>(standardPay);
            var superannuationDeductionAfterTaxLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine>(standardPay);

            // Hourly wage lines take hours, an amount and a job from the request.
            hourlyWagesLines.ForEach(c =>
            {
                category = this._data.GetPayrollCategoryMapById()[c.HourlyWagesPayrollCategoryId];
                // If several request lines share this UID, First takes the earliest one.
                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);
                if (currrentLine.Hours.HasValue)
                {
                    c.Hours = currrentLine.Hours.Value;
                }

                // An explicit amount wins. With only hours, the amount is computed from the
                // category, the hours and the employee's hourly rate, unless IsCalculated is set.
                // Example: Amount null, Hours 38, IsCalculated false gives
                // CalculateHourlyWageAmount(category, 38, HourlyRate); with IsCalculated true the
                // stored amount is kept.
                if (currrentLine.Amount.HasValue)
                {
                    c.Amount = currrentLine.Amount.Value;
                }
                else if (currrentLine.Hours.HasValue)
                {
                    if (!currrentLine.IsCalculated)
                    {
                        c.Amount = EmployeePayrollDetailsExtensions.CalculateHourlyWageAmount(category, currrentLine.Hours.Value, huxleyAggregate.HourlyRate);
                    }
                }

                // The job UID on the request line is resolved to a job id through the jobs map,
                // which covers only the job UIDs found in the request.
                c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
            });

            // Entitlement lines tied to wages take only hours; no amount or job is copied.
            entitlementLinesTiedToWage.ForEach(c =>
            {
                category = this._data.GetPayrollCategoryMapById()[c.EntitlementPayrollCategoryId];
                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);
                if (currrentLine.Hours.HasValue)
                {
                    c.Hours = currrentLine.Hours.Value;
                }
            });

            // Generic salary/wage lines and the user-defined deduction and superannuation lines
            // below take an amount only when one is supplied, so a null Amount leaves the stored
            // value, and their job is always reassigned.
            genericLines.ForEach(c =>
            {
                category = this._data.GetPayrollCategoryMapById()[c.SalaryWagesPayrollCategoryId];
                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);
                if (currrentLine.Amount.HasValue)
                {
                    c.Amount = currrentLine.Amount.Value;
                }

                c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
            });

            deductionLines.ForEach(c =>
            {
                category = this._data.GetPayrollCategoryMapById()[c.DeductionPayrollCategoryId];
                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);
                if (currrentLine.Amount.HasValue)
                {
                    c.Amount = currrentLine.Amount.Value;
                }

                c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
            });

            superannuationDeductionAfterTaxLines.ForEach(c =>
            {
                category = this._data.GetPayrollCategoryMapById()[c.SuperannuationDeductionAfterTaxPayrollCategoryId];
                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);
                if (currrentLine.Amount.HasValue)
                {
                    c.Amount = currrentLine.Amount.Value;
                }

                c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
            });

            superannuationDeductionBeforeTaxLines.ForEach(c =>
            {
                category = this._data.GetPayrollCategoryMapById()[c.SuperannuationDeductionBeforeTaxPayrollCategoryId];
                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);
                if (currrentLine.Amount.HasValue)
                {
                    c.Amount = currrentLine.Amount.Value;
                }

                c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
            });

            superannuationExpenseLines.ForEach(c =>
            {
                category = this._data.GetPayrollCategoryMapById()[c.SuperannuationExpensePayrollCategoryId];
                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);
                if (currrentLine.Amount.HasValue)
                {
                    c.Amount = currrentLine.Amount.Value;
                }

                c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
            });

            // The remaining loops cover system-case lines, and for these only the job id is
            // updated from the request. Hours and amounts stay as the aggregate holds them.
            deductionLinesForSystemCases.ForEach(c =>
                                                 {
                                                     category = this._data.GetPayrollCategoryMapById()[c.DeductionPayrollCategoryId];
                                                     var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);

                                                     c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
                                                 });

            taxLinesWithSystemCases.ForEach(c =>
                                            {
                                                category = this._data.GetPayrollCategoryMapById()[c.TaxPayrollCategoryId];
                                                var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);

                                                c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
                                            });

            expenseLinesWithSystemCases.ForEach(c =>
                                                {
                                                    category = this._data.GetPayrollCategoryMapById()[c.ExpensePayrollCategoryId];
                                                    var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);

                                                    c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
                                                });

            superannuationExpenseLinesWithSystemCases.ForEach(c =>
                                                               {
                                                                   category = this._data.GetPayrollCategoryMapById()[c.SuperannuationExpensePayrollCategoryId];
                                                                   var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);

                                                                   c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
                                                               });

            superannuationDeductionBeforeTaxLinesWithSystemCases.ForEach(c =>
                                                                         {
                                                                             category = this._data.GetPayrollCategoryMapById()[c.SuperannuationDeductionBeforeTaxPayrollCategoryId];
                                                                             var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);

                                                                             c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
                                                                         });

            superannuationDeductionAfterTaxLinesWithSystemCases.ForEach(c =>
                                                                        {
                                                                            category = this._data.GetPayrollCategoryMapById()[c.SuperannuationDeductionAfterTaxPayrollCategoryId];
                                                                            var currrentLine = lines.First(l => l.PayrollCategory.UID == category.UID);

                                                                            c.JobId = FunctionalExtensions.Maybe(currrentLine.Job, j => Extensions.Map(this._data.GetJobsMap(), j.UID));
                                                                        });
        }

        /// <summary>
        /// ToArray takes a snapshot in StandardPay order, so the loops iterate a fixed array even
        /// though they change line properties.
        /// </summary>
        private T[] GetLines<T>(IEnumerable<IEmployeePayrollDetailsLineBase> standardPay)
        {
            return standardPay.OfType<T>().ToArray();
        }

        /// <summary>
        /// Runs the validators in two stages. A missing payroll category throws at once. Otherwise
        /// the header category check, the per-line category checks and the per-line checks by index
        /// are combined into one list. ToList forces every deferred Concat, so all checks run here
        /// rather than when the caller enumerates.
        /// </summary>
        private IList<ValidationResult> Validate(Contracts.EmployeeStandardPay apiEntity, IEmployeePayrollDetails huxleyAggregate)
        {
            // ValidatePayrollCategoryAllProvided compares the request's categories with the
            // aggregate's standard pay lines.
            var payrollCategoryValidationResults =
                EmployeeStandardPayValidator.ValidatePayrollCategoryAllProvided(
                    apiEntity.PayrollCategories,
                    huxleyAggregate.StandardPay).ToList();

            // A failure here stops validation immediately, so the later checks, which look up each
            // aggregate line's category, never run against an incomplete request.
            if (payrollCategoryValidationResults.Any())
            {
                throw new ValidationException(payrollCategoryValidationResults);
            }

            // The lambda ignores its Guid argument and returns the category id looked up once for
            // the request's Category.
            return
                Enumerable.Empty<ValidationResult>()
                .Concat(CategoryValidator.ValidateNonNullCategoryExists(
                        apiEntity.Category,
                        guid => this._data.GetCategoryId(),
                        JSonPath.PathFor<Contracts.GeneralJournal, Guid>(g => g.Category.UID)))
                .Concat(this.ValidatePayrollCategories(apiEntity.PayrollCategories, huxleyAggregate))
                .Concat(apiEntity.PayrollCategories
                        .Maybe(c => c.SelectMany((t, i) => this.bcp(t, i)))
            )
            .ToList();
        }

        /// <summary>
        /// Validates the Payroll Category Lines.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="huxleyAggregate">The huxley aggregate.</param>
        /// <returns>Validation results.</returns>
        public IEnumerable<ValidationResult> ValidatePayrollCategories(
            Contracts.EmployeePayrollDetailsLine[] lines,
            IEmployeePayrollDetails huxleyAggregate)
        {
            // isCategoryFound and category are shared by all loops and rewritten on each
            // iteration. The validator receives the category value immediately, so later
            // iterations do not change earlier results.
            bool isCategoryFound;
            IPayrollCategoryLookup category;
            IEnumerable<ValidationResult> validationResults = Enumerable.Empty<ValidationResult>();
            // Every aggregate line kind is collected, including the plain entitlement lines, which
            // are validated here but have no loop in MapDetailsLines.
            IList<IEmployeePayrollDetailsLineBase> standardPay = huxleyAggregate.StandardPay;
            IEmployeePayrollDetailsHourlyWagesLine[] hourlyWagesLines = this.GetLines<IEmployeePayrollDetailsHourlyWagesLine>(standardPay);
            IEmployeePayrollDetailsUserDefinedEntitlementLine[] entitlementLinesTiedToWage = this.GetLines<IEmployeePayrollDetailsUserDefinedEntitlementLine>(standardPay);
            IEmployeePayrollDetailsLine[] genericLines = this.GetLines<IEmployeePayrollDetailsLine>(standardPay);
            IEmployeePayrollDetailsUserDefinedDeductionLine[] deductionLines = this.GetLines<IEmployeePayrollDetailsUserDefinedDeductionLine>(standardPay);
            IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine[] superannuationDeductionAfterTaxLines = this.GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine>(standardPay);
            IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine[] superannuationDeductionBeforeTaxLines = this.GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine>(standardPay);
            IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine[] superannuationExpenseLines = this.GetLines<IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine>(standardPay);
            IEmployeePayrollDetailsDeductionLine[] deductionLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsDeductionLine>(standardPay);
            IEmployeePayrollDetailsTaxLine[] taxLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsTaxLine>(standardPay);
            IEmployeePayrollDetailsExpenseLine[] expenseLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsExpenseLine>(standardPay);
            IEmployeePayrollDetailsSuperannuationExpenseLine[] superannuationExpenseLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsSuperannuationExpenseLine>(standardPay);
            IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine[] superannuationDeductionBeforeTaxLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine>(standardPay);
            IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine[] superannuationDeductionAfterTaxLinesWithSystemCases = this.GetLines<IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine>(standardPay);
            IEmployeePayrollDetailsEntitlementLine[] entitlementLines = this.GetLines<IEmployeePayrollDetailsEntitlementLine>(standardPay);
            // Each aggregate line's category id is looked up in the map, which is requested only
            // for the UIDs the request names. A line whose category cannot be resolved adds a
            // ValidatePayrollCategoryProvided(null) result; a resolved one goes to a validator
            // chosen by line kind.
            hourlyWagesLines.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.HourlyWagesPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    // Hourly wage lines use ValidatePayrollCategoryProvided with both the category
                    // and the request lines.
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(category, lines));
                }
            });

            // Entitlement lines tied to wages, the only kind that takes hours without an amount,
            // use the entitlement-specific validator.
            entitlementLinesTiedToWage.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.EntitlementPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryEntitlementLine(category, lines));
                }
            });

            // Generic and user-defined lines, which MapDetailsLines gives amounts, use the
            // settable financial line validator.
            genericLines.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.SalaryWagesPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategorySettableFinancialLine(category, lines));
                }
            });

            deductionLines.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.DeductionPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategorySettableFinancialLine(category, lines));
                }
            });

            superannuationDeductionAfterTaxLines.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.SuperannuationDeductionAfterTaxPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategorySettableFinancialLine(category, lines));
                }
            });

            superannuationDeductionBeforeTaxLines.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.SuperannuationDeductionBeforeTaxPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategorySettableFinancialLine(category, lines));
                }
            });

            superannuationExpenseLines.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.SuperannuationExpensePayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategorySettableFinancialLine(category, lines));
                }
            });

            // System-case lines, which MapDetailsLines gives only a job id, use the plain
            // financial line validator, as do the entitlement lines at the end.
            deductionLinesWithSystemCases.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.DeductionPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryFinancialLine(category, lines));
                }
            });

            taxLinesWithSystemCases.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.TaxPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryFinancialLine(category, lines));
                }
            });

            expenseLinesWithSystemCases.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.ExpensePayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryFinancialLine(category, lines));
                }
            });

            superannuationExpenseLinesWithSystemCases.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.SuperannuationExpensePayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryFinancialLine(category, lines));
                }
            });

            superannuationDeductionBeforeTaxLinesWithSystemCases.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.SuperannuationDeductionBeforeTaxPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryFinancialLine(category, lines));
                }
            });

            superannuationDeductionAfterTaxLinesWithSystemCases.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.SuperannuationDeductionAfterTaxPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryFinancialLine(category, lines));
                }
            });

            // Entitlement lines here are matched by IEmployeePayrollDetailsEntitlementLine,
            // separately from the user-defined entitlement lines above. A line of both kinds is
            // checked twice.
            entitlementLines.ForEach(c =>
            {
                isCategoryFound = this._data.GetPayrollCategoryMapById().TryGetValue(c.EntitlementPayrollCategoryId, out category);
                if (!isCategoryFound)
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryProvided(null));
                }
                else
                {
                    validationResults = validationResults.Concat(EmployeeStandardPayValidator.ValidatePayrollCategoryFinancialLine(category, lines));
                }
            });

            // The sequence is built from Concat calls, so enumerating it is deferred to the
            // caller; Validate forces it with ToList.
            return validationResults;
        }

        /// <summary>
        /// Per-request lookups from API UIDs to internal keys, all resolved through the command
        /// context's SurrogateKeyHelper for the given company file. Each is exposed as a Func so
        /// callers invoke it where needed, such as inside every line loop.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, Contracts.EmployeeStandardPay employeeStandardPay)
            {
                // The map is keyed by internal int payroll category id. It is built only from the
                // UIDs in the request, so aggregate lines whose categories the request omits are
                // not found in it.
                this.GetPayrollCategoryMapById = Extensions.Memoize(() =>
                employeeStandardPay.PayrollCategories.Maybe(cs => commandContext.SurrogateKeyHelper.GetPayrollCategoryKeysMapById(apiCompanyFile, cs.Select(c => c.PayrollCategory.UID).ToArray())));

                // Maybe on Category decides the value when the request has no category; otherwise
                // the category UID is resolved to its id.
                this.GetCategoryId = Extensions.Memoize(() => employeeStandardPay.Category.Maybe(c => commandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, c.UID)));

                // The job UIDs are gathered now from lines that have a job, with Distinct so each
                // job is requested only once, even when several lines share it.
                var jobs = employeeStandardPay.PayrollCategories.Where(t => t.Job != null).Select(t => t.Job.UID).Distinct().ToArray();
                this.GetJobsMap = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, jobs));
            }

            /// <summary>
            /// Invoked with a call, as in GetPayrollCategoryMapById()[id], which both
            /// MapDetailsLines and ValidatePayrollCategories use on every line.
            /// </summary>
            public Func<IDictionary<int, IPayrollCategoryLookup>> GetPayrollCategoryMapById { get; private set; }

            public Func<IDictionary<Guid, ILookup>> GetJobsMap { get; private set; }

            /// <summary>
            /// A nullable id, which Validate checks and MapApiEntityToHuxleyAggregate writes to the
            /// aggregate's CategoryId.
            /// </summary>
            public Func<int?> GetCategoryId { get; private set; }
        }
    }
}
