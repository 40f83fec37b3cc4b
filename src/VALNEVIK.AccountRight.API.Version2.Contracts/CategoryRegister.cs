using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A category's activity on one account for one month of a financial year.
    /// </summary>
    public class CategoryRegister : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public AccountLink Account { get; set; }

        public CategoryLink Category { get; set; }

        /// <summary>
        /// Year and Month name a month of a financial year, not necessarily of a calendar year.
        /// </summary>
        public int Year { get; set; }

        public int Month { get; set; }

        public decimal Activity { get; set; }

        public decimal YearEndActivity { get; set; }
    }
}
