// Stand-in for Huxley's employee payroll details service. Rows: EmployeePayrollDetail {RecordId, Uid, ChangeCtr,
// LastModified, EmployeeId (the employee's Card.RecordId), ...}, one per employee. The card service makes an employee's
// row with the card; new payroll details of an employee that has a row without payroll details (no Uid) take that row.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;
using CardType = VALNEVIK.Huxley.API.Enums.CardType;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class EmployeePayrollDetailsService : BusinessObjectService<IEmployeePayrollDetails, EmployeePayrollDetailsObject>, IEmployeePayrollDetailsService
    {
        public EmployeePayrollDetailsService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "EmployeePayrollDetail";

        protected override string ObjectName => "employee payroll details";

        /// <summary>Payroll details are the rows that have been saved as payroll details (with a Uid).</summary>
        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetGuid("Uid") != null);

        public override IEmployeePayrollDetails GetNewItem() => new EmployeePayrollDetailsObject();

        protected override JObject NewRow(EmployeePayrollDetailsObject obj)
        {
            var row = Store.Rows(EntityName).FirstOrDefault(r => r.GetInt("EmployeeId") == obj.EmployeeId && r.GetGuid("Uid") == null);
            if (row == null)
                return base.NewRow(obj);
            row.Set("ChangeCtr", ChangeCounters.Next());
            return row;
        }

        protected override EmployeePayrollDetailsObject Load(JObject row)
        {
            var details = Identify(new EmployeePayrollDetailsObject(), row);
            details.EmployeeId = row.GetInt("EmployeeId") ?? 0;
            return details;
        }

        protected override void Validate(EmployeePayrollDetailsObject details, JObject existingRow, ValidationErrors errors)
        {
            if (Rows.ById(Store, "Card", details.EmployeeId)?.GetInt("CardType") != (int)CardType.Employee)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IEmployeePayrollDetails.EmployeeId), $"There is no employee {details.EmployeeId}.");
            else if (ObjectRows.Any(r => r.GetInt("EmployeeId") == details.EmployeeId && r.GetInt("RecordId") != details.Id))
                errors.Add(ValidationCodes.DuplicateValue, nameof(IEmployeePayrollDetails.EmployeeId), $"Employee {details.EmployeeId} already has payroll details.");
        }

        protected override void Write(EmployeePayrollDetailsObject details, JObject row, bool isNew)
        {
            row.Set("EmployeeId", details.EmployeeId);
        }
    }
}
