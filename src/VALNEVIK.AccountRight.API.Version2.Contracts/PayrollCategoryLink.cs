/*
 * A reference to a payroll category by its UID, with its name and type.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class PayrollCategoryLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }

        public PayrollCategoryType Type { get; set; }
    }
}
