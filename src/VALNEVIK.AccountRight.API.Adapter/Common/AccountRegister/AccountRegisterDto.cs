/*
 * Carries one account register row for the account in AccountId, for the period given by Month and
 * Year, with its activity and adjustment amounts, each alongside a separate 13-period figure.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    public class AccountRegisterDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public int AccountId { get; set; }
        public decimal Activity { get; set; }
        public decimal Activity13Period { get; set; }
        public decimal Adjustment { get; set; }
        public decimal Adjustment13Period { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        
        /// <summary>
        /// Nullable, so a register row may carry no unit count at all.
        /// </summary>
        public decimal? UnitCount { get; set; }
    }
}
