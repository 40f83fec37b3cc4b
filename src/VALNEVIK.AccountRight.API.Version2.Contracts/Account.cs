using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An account of the company file's chart of accounts. Number is the number after the dash of the display id
    /// (-1 when the company file uses alphanumeric account identifiers); RawRecordId is its record id.
    /// </summary>
    public class Account : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public int RawRecordId { get; set; }

        public string DisplayID { get; set; }

        public int Number { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Classification Classification { get; set; }

        public AccountType Type { get; set; }

        public int Level { get; set; }

        public bool IsActive { get; set; }

        public bool IsHeader { get; set; }

        public AccountLink ParentAccount { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal OpeningBalance { get; set; }

        public decimal CurrentBalance { get; set; }

        public BankingDetails BankingDetails { get; set; }

        public DateTime? LastReconciledDate { get; set; }

        public DateTime? LastModified { get; set; }
    }
}
