// Stand-in for Huxley's employee payment summary service. Rows:
//   EmployeePaymentSummary {RecordId, Uid, ChangeCtr, EmployeePayrollDetailId, PayrollYear, IsAmended}, an employee's payment
//                          summary of a payroll year (the original, or an amendment of it)
//   EmployeePayrollDetail  {RecordId, Uid, TerminationDate} (read: the summary's employee and whether the employment has ended)
using System;
using System.Linq;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class EmployeePaymentSummaryService : IEmployeePaymentSummaryService
    {
        private readonly CompanyFile _companyFile;

        public EmployeePaymentSummaryService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public IEmployeePaymentSummaryAdditionalInfo GetEmployeePaymentSummaryAdditionalInfo(Guid employeePayrollDetailsUid)
        {
            var store = _companyFile.Store;
            lock (store.SyncRoot)
            {
                var details = store.Rows("EmployeePayrollDetail").FirstOrDefault(r => r.GetGuid("Uid") == employeePayrollDetailsUid);
                var summary = details == null ? null : Rows.Where(store, "EmployeePaymentSummary", "EmployeePayrollDetailId", details.GetInt("RecordId") ?? 0)
                    .OrderByDescending(r => r.GetInt("PayrollYear")).FirstOrDefault();
                return summary == null ? null : new AdditionalInfo
                {
                    EmployeePaymentSummaryGuid = summary.GetGuid("Uid") ?? Guid.Empty,
                    PayrollYear = summary.GetInt("PayrollYear") ?? 0,
                    IsOriginal = !summary.GetBool("IsAmended"),
                    IsTerminated = details.GetDate("TerminationDate") != null
                };
            }
        }

        private sealed class AdditionalInfo : IEmployeePaymentSummaryAdditionalInfo
        {
            public Guid EmployeePaymentSummaryGuid { get; set; }

            public int PayrollYear { get; set; }

            public bool IsOriginal { get; set; }

            public bool IsTerminated { get; set; }
        }
    }
}
