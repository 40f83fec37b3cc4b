using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The company file's accounting properties: its current financial year, the last month of the financial year and the conversion date.
    /// </summary>
    public class AccountingProperties : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public int CurrentFinancialYear { get; set; }

        public int LastMonthFinancialYear { get; set; }

        public DateTime ConversionDate { get; set; }
    }
}
