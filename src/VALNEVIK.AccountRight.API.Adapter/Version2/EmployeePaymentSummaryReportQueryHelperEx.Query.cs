/*
 * Reads the payroll details rows behind the employee payment summary report. GetPrimaryKeyQuery
 * finds one row by its UID, and GetEntitiesQuery lists rows with their employee card and
 * employment basis. The list query ANDs a non-null Uid condition and the caller's filter, then
 * applies the OData where filter last.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class EmployeePaymentSummaryReportQueryHelperEx
    {
        /// <summary>
        /// Alias of the employee card. Every CardFields reference in the list query carries it
        /// through SetObjectAlias so that it refers to the joined card.
        /// </summary>
        private const string AliasEmployee = "alias_employee";

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Only the Uid is checked, with no card type or employee condition. Guid.Parse throws
            // FormatException on a malformed key.
            return Common.Extensions.PrimaryKeyQuery<EmployeePayrollDetailEntity>(EmployeePayrollDetailFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The payroll details (rows with a Uid) the filter selects, with their employee and employment basis.</summary>
        private DynamicQuery<EmployeePayrollDetailsDto> GetEntitiesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The card is inner joined, so a payroll details row whose EmployeeId matches no card
            // is not listed. No ordering is set.
            var query = factory.Create()
                .From(factory.EmployeePayrollDetail
                    .InnerJoin(factory.Card.As(AliasEmployee)).On(CardFields.RecordId.SetObjectAlias(AliasEmployee) == EmployeePayrollDetailFields.EmployeeId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new EmployeePayrollDetailsDto
                {
                    RecordID = EmployeePayrollDetailFields.RecordId.ToValue<int>(),
                    UID = EmployeePayrollDetailFields.Uid.ToValue<Guid>(),
                    ChangeCtr = EmployeePayrollDetailFields.ChangeCtr.ToValue<byte[]>(),
                    Employee = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasEmployee).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasEmployee).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasEmployee).ToValue<string>()
                    },
                    EmploymentBasis = EmployeePayrollDetailFields.EmploymentBasis.ToValue<EmploymentType>()
                });
            // Rows without a Uid are left out, since GetPrimaryKeyQuery matches by Uid and could
            // never fetch them back.
            query.AndWhere(EmployeePayrollDetailFields.Uid.IsNotNull());
            query.AndWhere(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
