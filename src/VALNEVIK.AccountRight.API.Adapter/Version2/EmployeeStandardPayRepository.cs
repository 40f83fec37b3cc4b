/*
 * Reads employee standard pay from payroll details records. Each read runs two queries on one
 * adapter with the same filter: one for header rows and one for their category lines. The lines
 * are grouped by payroll details id and joined back onto the headers in memory. In MapLines, lines
 * whose type is computed have their hours and amount blanked, and lines are ordered by type.
 */
using System.Collections.Generic;
using System.Linq;
using LLBLGen = VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Pairs the query helper below with EmployeeStandardPayCommandHelper, each built with a new
    /// CommandContext.
    /// </summary>
    public class EmployeeStandardPayRepository : RepositoryEx2<EmployeeStandardPay, IEmployeePayrollDetailsService, IEmployeePayrollDetails>
    {
        public EmployeeStandardPayRepository(IApiRequestLogWriter requestLogWriter)
            : base(new EmployeeStandardPayRepositoryQueryHelperEx(requestLogWriter), new EmployeeStandardPayCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }
    }

    public partial class EmployeeStandardPayRepositoryQueryHelperEx : QueryHelperEx<EmployeeStandardPay>
    {
        public EmployeeStandardPayRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        { }

        /// <summary>
        /// A standard pay is identified by the UID of its payroll details row, so single lookups
        /// filter on that column.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(System.Guid id)
        {
            return LLBLGen.HelperClasses.EmployeePayrollDetailFields.Uid == id;
        }


        protected override IEnumerable<EmployeeStandardPay> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, List<EmployeePayrollDetailsLineDto>> lines;
            List<EmployeeStandardPayDto> dtos;
            // Both queries run inside one adapter scope. The header list is materialised with
            // ToList before the adapter is disposed, so the deferred Select below does not touch
            // the adapter.
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                dtos = apiAdapter
                    .FetchQuery<EmployeeStandardPayDto>(GetEntitiesQuery(filterPredicate)).ToList();

                // Groups lines per payroll details id. For example, ids 5,5,7 give keys 5 (two
                // lines) and 7 (one line).
                lines = apiAdapter
                    .FetchQuery<EmployeePayrollDetailsLineDto>(EmployeePayrollDetailsLineQuery(filterPredicate))
                    .GroupBy(c => c.EmployeePayrollDetailsId)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }
            // The Select is deferred; mapping happens when the caller enumerates, using the
            // dictionary captured above.
            return dtos                                    
                .Select(c =>
                {
                    var employeePaymentDetails =
                       new EmployeeStandardPay
                       {
                           UID = c.UID,
                           Employee = c.Employee.ConvertToCardLink<EmployeeLink>(),
                           EmployeePayrollDetails = new EmployeePayrollDetailsLink { UID = c.UID },
                           PayFrequency = c.PayFrequency,
                           HoursPerPayFrequency = c.HoursPerPayFrequency,
                           Memo = c.Memo,
                           Category = c.Category.ConvertToCategoryLink(),
                           RowVersion = c.ChangeCtr.ToLong()
                       };

                   // A header with no lines leaves PayrollCategories unset rather than setting it
                   // to an empty array.
                   if (lines.ContainsKey(c.EmployeePayrollDetailsId))
                   {
                       MapLines(employeePaymentDetails, lines[c.EmployeePayrollDetailsId]);
                   }
                   return employeePaymentDetails;
               });
        }

        /// <summary>
        /// Sorts lines by their type and builds category links. When IsPayrollCategoryCalculated is
        /// true for the type, Hours and Amount are sent as null while IsCalculated is true.
        /// </summary>
        private void MapLines(EmployeeStandardPay employeePaymentDetails, List<EmployeePayrollDetailsLineDto> lines)
        {
            var mappedLines =
               lines.OrderBy(c => c.Type)
                    .Select(c => new EmployeePayrollDetailsLine()
                    {
                        PayrollCategory = new PayrollCategoryLink
                        {
                            UID = c.PayrollCategoryUID,
                            Name = c.PayrollCategoryName,
                            Type = c.PayrollCategoryType.GetPayrollCategoryType()
                        },
                        IsCalculated = EmployeeStandardPayCalculationHelper.IsPayrollCategoryCalculated(c.Type),
                        Hours = (EmployeeStandardPayCalculationHelper.IsPayrollCategoryCalculated(c.Type)) ? null : c.Hours,
                        Amount = (EmployeeStandardPayCalculationHelper.IsPayrollCategoryCalculated(c.Type)) ? null : c.Amount,
                        Job = c.JobLinkDto.ConvertToJobLink(),
                    }).ToArray();

            // Only assigns when at least one line was mapped.
            if (mappedLines.Any())
            {
                employeePaymentDetails.PayrollCategories = mappedLines;
            }
        }
    }
}
