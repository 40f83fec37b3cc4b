/*
 * Serves read-only queries for employee payment summary reports. OData property paths are mapped
 * to payroll-detail and card columns, and matching payroll-detail rows are fetched as DTOs. Each
 * row then becomes a report, with a payment summary service call supplying the year, the original
 * or amended status and the summary types. The base QueryHelperEx uses the PropertyMapCache filled
 * here, and GetSingleEntityPredicate narrows the query to one payroll-detail Uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class EmployeePaymentSummaryReportQueryHelperEx : QueryHelperEx<EmployeePaymentSummaryReport>
    {
        /// <summary>
        /// Alias given to the Card table, so the Employee.UID and Employee.DisplayID mappings refer
        /// to the same joined card rows.
        /// </summary>
        private const string AliasCard = "alias_card";
        public EmployeePaymentSummaryReportQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Runs once per type and registers in the shared PropertyMapCache the OData paths this
        /// report can be queried by.
        /// </summary>
        static EmployeePaymentSummaryReportQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] =
                new PropertyMapEntry(EmployeePayrollDetailFields.Uid, false, false);
            // Employee paths live on the Card table, so their entries carry a callback that
            // inner-joins Card under AliasCard on Card.RecordId equal to the payroll detail's
            // EmployeeId.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Employee.UID)] =
                new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCard),
                    (factory, operand) => operand.InnerJoin(factory.Card.As(AliasCard)).On(CardFields.RecordId.SetObjectAlias(AliasCard) == EmployeePayrollDetailFields.EmployeeId));

            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.Employee.DisplayID)] =
                            new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCard),
                                (factory, operand) => operand.InnerJoin(factory.Card.As(AliasCard)).On(CardFields.RecordId.SetObjectAlias(AliasCard) == EmployeePayrollDetailFields.EmployeeId));          
        }      

        protected override IEnumerable<EmployeePaymentSummaryReport> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<EmployeePayrollDetailsDto> dtoItems;
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // ToList materialises the rows inside the using block, before the adapter is
                // disposed.
                dtoItems = adapter.FetchQuery<EmployeePayrollDetailsDto>(GetEntitiesQuery(filterPredicate)).ToList();
            }

            // The projection is lazy, so the summary service is called once per row each time the
            // result is enumerated.
            return dtoItems.Select(x => new EmployeePaymentSummaryReport
            {
                UID = x.UID,
                Employee = x.Employee.ConvertToCardLink<EmployeeLink>(),
                EmployeePaymentSummary = BuildEmployeePaymentSummary(apiCompanyFile, x.UID, x.EmploymentBasis.GetEmploymentBasisMappedType()),
                RowVersion = x.ChangeCtr.ToLong()
            });
        }

        /// <summary>
        /// Returns null when the service has no additional info for the payroll detail, which
        /// leaves the report's EmployeePaymentSummary empty. Otherwise Status is Original when
        /// IsOriginal is set and Amended when it is not.
        /// </summary>
        private EmployeePaymentSummary BuildEmployeePaymentSummary(
            ApiCompanyFile apiCompanyFile, Guid payrollDetailsId, EmploymentBasis employmentBasis)
        {
            var paymentSummary = new EmployeePaymentSummary();
            var additionalInfo =
                apiCompanyFile.CreateService<IEmployeePaymentSummaryService>()
                    .GetEmployeePaymentSummaryAdditionalInfo(payrollDetailsId);

            if (additionalInfo == null)
            {
                return null;
            }

            paymentSummary.Year = additionalInfo.PayrollYear;
            paymentSummary.Status = additionalInfo.IsOriginal
                ? PaymentSummaryStatus.Original
                : PaymentSummaryStatus.Amended;
            paymentSummary.Types = new List<EmployeePaymentSummaryTypeLink>();

            AddPaymentSummary(employmentBasis, paymentSummary, additionalInfo);
            return paymentSummary;
        }

        /// <summary>
        /// Fills Types from the employment basis. PAYG adds an Employee link, plus an Employer link
        /// for a terminated employee. Contractor adds a Contractor link, and any other basis leaves
        /// Types empty. Each UID is rebuilt by parsing the string form of
        /// EmployeePaymentSummaryGuid, so that value must format as a GUID or the constructor
        /// throws.
        /// </summary>
        private static void AddPaymentSummary(EmploymentBasis employmentBasis, EmployeePaymentSummary paymentSummary,
            IEmployeePaymentSummaryAdditionalInfo additionalInfo)
        {
            if (employmentBasis == EmploymentBasis.PAYG)
            {
                paymentSummary.Types.Add(new EmployeePaymentSummaryTypeLink
                {
                    UID =
                        new Guid(additionalInfo.EmployeePaymentSummaryGuid.ToString()),
                    Type = EmployeePaymentSummaryType.Employee
                });

                if (additionalInfo.IsTerminated)
                {
                    paymentSummary.Types.Add(new EmployeePaymentSummaryTypeLink
                    {
                        UID =
                            new Guid(additionalInfo.EmployeePaymentSummaryGuid
                                .ToString()),
                        Type = EmployeePaymentSummaryType.Employer
                    });
                }
            }

            if (employmentBasis == EmploymentBasis.Contractor)
            {
                paymentSummary.Types.Add(new EmployeePaymentSummaryTypeLink
                {
                    UID = new Guid(additionalInfo.EmployeePaymentSummaryGuid.ToString()),
                    Type = EmployeePaymentSummaryType.Contractor
                });
            }
        }

        /// <summary>
        /// A single report is addressed by its payroll detail Uid, the same column the UID path
        /// maps to.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return EmployeePayrollDetailFields.Uid == id;
        }
    }
}
