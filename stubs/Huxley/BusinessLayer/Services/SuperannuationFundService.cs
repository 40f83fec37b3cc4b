// Stand-in for Huxley's superannuation fund service. Row written per fund:
//   SuperannuationFund {RecordId, Uid, ChangeCtr, LastModified, Description (the name), EmployerMembershipNumber,
//                       ContactPhoneNumber, Website, FundType (0 APRA, 1 self managed), IsPaySuperFund, SuperProductAbn,
//                       SuperProductId, SuperProductName}
// A fund's name is required and unique; a fund an employee's payroll details name (EmployeePayrollDetail.SuperannuationFundId)
// is not deleted.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class SuperannuationFundService : BusinessObjectService<ISuperannuationFund, SuperannuationFundObject>, ISuperannuationFundService
    {
        private const int MaxDescriptionLength = 76;

        public SuperannuationFundService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "SuperannuationFund";

        protected override string ObjectName => "superannuation fund";

        public override ISuperannuationFund GetNewItem() => new SuperannuationFundObject();

        public ISuperannuationFund GetNewSuperannuationFund() => GetNewItem();

        protected override SuperannuationFundObject Load(JObject row)
        {
            var fund = Identify(new SuperannuationFundObject(), row);
            fund.Description = row.GetString("Description");
            fund.EmployerMembershipNumber = row.GetString("EmployerMembershipNumber");
            fund.ContactPhoneNumber = row.GetString("ContactPhoneNumber");
            fund.Website = row.GetString("Website");
            fund.FundType = row.GetInt("FundType") ?? 0;
            fund.IsPaySuperFund = row.GetBool("IsPaySuperFund");
            fund.SuperProductAbn = row.GetString("SuperProductAbn");
            fund.SuperProductId = row.GetString("SuperProductId");
            fund.SuperProductName = row.GetString("SuperProductName");
            return fund;
        }

        protected override void Validate(SuperannuationFundObject fund, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(fund.Description, nameof(ISuperannuationFund.Description));
            errors.MaxLength(fund.Description, MaxDescriptionLength, nameof(ISuperannuationFund.Description));
            if (!string.IsNullOrWhiteSpace(fund.Description)
                && ObjectRows.Any(r => r.GetInt("RecordId") != fund.Id && string.Equals(r.GetString("Description"), fund.Description.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ISuperannuationFund.Description), $"Another superannuation fund is named {fund.Description}.");
        }

        protected override void Write(SuperannuationFundObject fund, JObject row, bool isNew)
        {
            row.Set("Description", fund.Description.Trim());
            row.Set("EmployerMembershipNumber", fund.EmployerMembershipNumber);
            row.Set("ContactPhoneNumber", fund.ContactPhoneNumber);
            row.Set("Website", fund.Website);
            row.Set("FundType", fund.FundType);
            row.Set("IsPaySuperFund", fund.IsPaySuperFund);
            row.Set("SuperProductAbn", fund.SuperProductAbn);
            row.Set("SuperProductId", fund.SuperProductId);
            row.Set("SuperProductName", fund.SuperProductName);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (Rows.IsReferenced(Store, "EmployeePayrollDetail", "SuperannuationFundId", row.GetInt("RecordId").Value))
                errors.Add(ValidationCodes.RecordInUse, nameof(ISuperannuationFund.Description), "Employees' payroll details name the superannuation fund.");
        }
    }
}
