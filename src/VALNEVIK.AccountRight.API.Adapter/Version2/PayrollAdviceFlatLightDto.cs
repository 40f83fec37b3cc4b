/*
 * Holds the minimal payroll advice row: employee, payment date and one payroll category line whose
 * hours and amount may be absent.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class PayrollAdviceFlatLightDto
	{
		public int EmployeeId { get; set; }
		public DateTime PaymentDate { get; set; }

		public decimal? LineHours { get; set; }
		public decimal? LineAmount { get; set; }
		public int LinePayrollCategoryId { get; set; }
	}
}
