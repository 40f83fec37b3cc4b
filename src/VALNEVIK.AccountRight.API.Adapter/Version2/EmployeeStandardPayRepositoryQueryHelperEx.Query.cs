/*
 * Reads employees' standard pays, keyed by the UID of their payroll details row.
 * GetPrimaryKeyQuery finds one row by that UID, GetEntitiesQuery lists payroll details with their
 * employee card and category, and EmployeePayrollDetailsLineQuery lists their standard pay lines.
 * Both list queries drop rows without a Uid and AND in the caller's filter. The line rows carry
 * EmployeePayrollDetailsId, which the entity rows also return, so lines can be grouped under their
 * entity.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using HuxleyPayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class EmployeeStandardPayRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Matches by Uid alone. Guid.Parse throws FormatException for a key that is not a
            // GUID.
            return Common.Extensions.PrimaryKeyQuery<EmployeePayrollDetailEntity>(EmployeePayrollDetailFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The standard pays of the payroll details (rows with a Uid) the filter selects, with the employee and category.</summary>
        private DynamicQuery<EmployeeStandardPayDto> GetEntitiesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The card is inner joined, so payroll details without a matching card are not listed.
            // The category is left joined, so details without a category still appear, with null
            // category fields. No ordering is set.
            var query = factory.Create()
                .From(factory.EmployeePayrollDetail
                    .InnerJoin(factory.Card).On(CardFields.RecordId == EmployeePayrollDetailFields.EmployeeId)
                    .LeftJoin(factory.Category).On(CategoryFields.RecordId == EmployeePayrollDetailFields.CategoryId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new EmployeeStandardPayDto
                {
                    CardId = CardFields.RecordId.ToValue<int>(),
                    EmployeePayrollDetailsId = EmployeePayrollDetailFields.RecordId.ToValue<int>(),
                    UID = EmployeePayrollDetailFields.Uid.ToValue<Guid>(),
                    ChangeCtr = EmployeePayrollDetailFields.ChangeCtr.ToValue<byte[]>(),
                    Employee = new CardLinkDto
                    {
                        UID = CardFields.Uid.ToValue<Guid?>(),
                        Name = CardFields.Name.ToValue<string>(),
                        Name2 = CardFields.Name2.ToValue<string>(),
                        Company = CardFields.CompanyName.ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.ToValue<string>()
                    },
                    PayFrequency = EmployeePayrollDetailFields.PayFrequency.ToValue<PayFrequency>(),
                    HoursPerPayFrequency = EmployeePayrollDetailFields.WeeklyPayPeriodHours.ToValue<decimal>(),
                    Memo = EmployeePayrollDetailFields.Memo.ToValue<string>(),
                    Category = new CategoryLinkQueryDto
                    {
                        RecordId = CategoryFields.RecordId.ToValue<int>(),
                        Uid = CategoryFields.Uid.ToValue<Guid?>(),
                        Name = CategoryFields.CategoryName.ToValue<string>(),
                        DisplayID = CategoryFields.CategoryNumber.ToValue<string>()
                    }
                });
            // Excluding rows without a Uid keeps the list to records that GetPrimaryKeyQuery can
            // fetch, since it matches by Uid.
            query.AndWhere(EmployeePayrollDetailFields.Uid.IsNotNull());
            query.AndWhere(filterPredicate);
            // The OData where filter is applied after the Uid condition and the caller's filter.
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>The lines of the standard pays the filter selects, with their payroll category and job.</summary>
        private DynamicQuery<EmployeePayrollDetailsLineDto> EmployeePayrollDetailsLineQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The standard pay line and the payroll category are inner joined, so a payroll
            // details row with no lines yields no rows and a line whose category is missing is
            // dropped. The job is left joined, so a line without a job returns a JobLinkDto whose
            // fields are null. No ordering is set.
            var query = factory.Create()
                .From(factory.EmployeePayrollDetail
                    .InnerJoin(factory.EmployeeStandardPayLine).On(EmployeeStandardPayLineFields.EmployeePayrollDetailId == EmployeePayrollDetailFields.RecordId)
                    .InnerJoin(factory.PayrollCategory).On(PayrollCategoryFields.RecordId == EmployeeStandardPayLineFields.PayrollCategoryId)
                    .LeftJoin(factory.Job).On(JobFields.RecordId == EmployeeStandardPayLineFields.JobId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new EmployeePayrollDetailsLineDto
                {
                    EmployeePayrollDetailsId = EmployeeStandardPayLineFields.EmployeePayrollDetailId.ToValue<int>(),
                    PayrollCategoryUID = PayrollCategoryFields.Uid.ToValue<Guid>(),
                    PayrollCategoryName = PayrollCategoryFields.Description.ToValue<string>(),
                    PayrollCategoryType = PayrollCategoryFields.Type.ToValue<HuxleyPayrollCategoryType>(),
                    Hours = EmployeeStandardPayLineFields.Hours.ToValue<decimal?>(),
                    Amount = EmployeeStandardPayLineFields.Amount.ToValue<decimal?>(),
                    JobLinkDto = new JobLinkDto
                    {
                        UID = JobFields.Uid.ToValue<Guid?>(),
                        Number = JobFields.Identifier.ToValue<string>(),
                        Name = JobFields.Name.ToValue<string>()
                    },
                    Type = EmployeeStandardPayLineFields.Type.ToValue<EmployeePayrollDetailsLineTypes>(),
                    CalculationBasis = PayrollCategoryFields.CalculationBasis.ToValue<int?>()
                });
            // This is the same Uid condition as in GetEntitiesQuery, so lines are only returned
            // for payroll details that have a Uid.
            query.AndWhere(EmployeePayrollDetailFields.Uid.IsNotNull());
            query.AndWhere(filterPredicate);
            // The query is returned without AppendODataRelatedWhereFilter, so only the Uid
            // condition and the caller's filter narrow the lines, although the OData joins are
            // still added.
            return query;
        }
    }
}
