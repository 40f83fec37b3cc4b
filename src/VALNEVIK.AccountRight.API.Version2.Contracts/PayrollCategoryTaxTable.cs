/*
 * Names a PAYG withholding tax table by its UID, with the row version the company file keeps for
 * it.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A PAYG withholding tax table.
    /// </summary>
    public class PayrollCategoryTaxTable : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Name { get; set; }
    }
}
