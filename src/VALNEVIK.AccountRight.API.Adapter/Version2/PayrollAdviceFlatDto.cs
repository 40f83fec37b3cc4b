/*
 * Carries one flattened payroll advice row, adding employee, pay period, pay totals and employment
 * details to the per-line payroll category fields it inherits.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class PayrollAdviceFlatDto : PayrollAdviceFlatLightDto
	{
		/// <summary>
		/// These record ids and the event UID tie each row to the payroll details record and
		/// payment event it comes from.
		/// </summary>
		public int EmployeePayrollDetailsRecordId { get; set; }
		public Guid EmployeePaymentEventUID { get; set; }
		public int EmployeePaymentEventRecordId { get; set; }

		public CardLinkDto Employee { get; set; }
		public DateTime PayPeriodStart { get; set; }
		public DateTime PayPeriodEnd { get; set; }

		public decimal GrossPay { get; set; }
		public decimal NetPay { get; set; }

		public string ChequeNumber { get; set; }
		/// <summary>
		/// The nullable members let a row leave out the birth date, classification and fund.
		/// </summary>
		public DateTime? DateOfBirth { get; set; }
		public PayFrequency PayFrequency { get; set; }
		public decimal CurrentAnnualSalary { get; set; }
		public decimal CurrentHourlyRate { get; set; }
		public int? EmploymentClassificationId { get; set; }
		public int? SuperannuationFundId { get; set; }
	}
}
