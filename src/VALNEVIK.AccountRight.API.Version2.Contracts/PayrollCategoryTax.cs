using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The tax (PAYG withholding) payroll category.
    /// </summary>
    public class PayrollCategoryTax : PayrollCategory
    {
        public AccountLink PayableAccount { get; set; }

        public DateTime? TaxTableRevisionDate { get; set; }
    }
}
