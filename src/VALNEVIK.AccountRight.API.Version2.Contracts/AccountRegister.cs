/*
 * Register row holding an account's figures for one month of a financial year. It points at the
 * account through an AccountLink and is keyed by a Guid UID.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An account's activity and adjustments for one month of a financial year.
    /// </summary>
    public class AccountRegister : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public AccountLink Account { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public decimal Activity { get; set; }

        public decimal Adjustment { get; set; }

        public decimal YearEndActivity { get; set; }

        public decimal YearEndAdjustment { get; set; }

        /// <summary>
        /// Nullable, so a row can carry no unit count while the decimal amounts always hold a
        /// value.
        /// </summary>
        public decimal? UnitCount { get; set; }
    }
}
