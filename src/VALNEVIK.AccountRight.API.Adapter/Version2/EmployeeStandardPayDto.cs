/*
 * Flat projection of one employee payroll details row for standard pay reads.
 * EmployeeStandardPayRepository turns each row into an EmployeeStandardPay, using
 * EmployeePayrollDetailsId to attach lines and ChangeCtr as the row version.
 */
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EmployeeStandardPayDto
    {
        public int CardId { get; set; }
        public byte[] ChangeCtr { get; set; }
        public System.Guid UID { get; set; }
        public System.DateTime LastModified { get; set; }
        public CardLinkDto Employee { get; set; }
        public int EmployeePayrollDetailsId { get; set; }
        public PayFrequency PayFrequency { get; set; }
        public decimal HoursPerPayFrequency { get; set; }
        public Dto.CategoryLinkQueryDto Category { get; set; }
        public string Memo { get; set; }
    }
}
