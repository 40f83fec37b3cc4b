namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee card: the contact fields, links to the employee's payroll, payment and standard pay details, and time billing rates.
    /// </summary>
    public class Employee : Contact
    {
        public EmployeePayrollDetailsLink EmployeePayrollDetails { get; set; }

        public EmployeePaymentDetailsLink EmployeePaymentDetails { get; set; }

        public EmployeeStandardPayLink EmployeeStandardPay { get; set; }

        public EmployeeTimeBillingInfo TimeBillingDetails { get; set; }

        public ProductLevelType ProductLevel { get; set; }

        public ComplianceRegion ProductRegion { get; set; }
    }
}
