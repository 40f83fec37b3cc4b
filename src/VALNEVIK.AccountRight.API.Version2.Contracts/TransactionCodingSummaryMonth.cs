using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The bank feed transactions of a month: how many are not yet coded and how many were coded by auto approval.
    /// </summary>
    public class TransactionCodingSummaryMonth : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int TotalUncoded { get; set; }

        public int TotalAutoCoded { get; set; }
    }
}
