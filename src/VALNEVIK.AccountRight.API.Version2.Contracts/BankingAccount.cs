/*
 * Holds one bank-feed account record as plain settable properties; UID fulfils IEntityUid, and
 * Account links the record to its account in the company file.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bank or credit card account set up for bank feeds; its numbers are masked.
    /// </summary>
    public class BankingAccount : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        /// <summary>
        /// The ledger account this banking record belongs to.
        /// </summary>
        public AccountLink Account { get; set; }

        public string FinancialInstitution { get; set; }

        public string BankLinkStatus { get; set; }

        /// <summary>
        /// Null when no reconciliation date is held.
        /// </summary>
        public DateTime? LastReconciledDate { get; set; }

        public ComplianceRegion ComplianceRegion { get; set; }

        public string BankAccountName { get; set; }

        public string BSB { get; set; }

        public string BankAccountNumber { get; set; }

        public string CardName { get; set; }

        public string CardNumber { get; set; }
    }
}
