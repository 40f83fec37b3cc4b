/*
 * Account of the chart of accounts with its display fields, balances and optional banking details;
 * the IsNew flag it reports to IBaseEntity lives in a private field that only SetIsNew changes.
 */
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// An account of the company file's chart of accounts; its id is "type-number", such as "1-1100".
    /// </summary>
    public class Account : IEntity<string>, IBaseEntity
    {
        /// <summary>
        /// False until SetIsNew(true) is called; read only through IBaseEntity.IsNew.
        /// </summary>
        private bool _isNew;

        public string Id { get; set; }

        /// <summary>
        /// The company file's 8-byte big-endian row version read as a long by
        /// RowVersionExtensions.ToLong: bytes 00 00 00 00 00 00 01 02 give 258.
        /// </summary>
        public long RowVersion { get; set; }

        public int RawRecordId { get; set; }

        public int AccountNumber { get; set; }

        public string AccountName { get; set; }

        public string AccountDescription { get; set; }

        /// <summary>
        /// Nullable, so an account can carry no type; SubType is nullable in the same way.
        /// </summary>
        public AccountType? AccountType { get; set; }

        public SubAccountType? SubType { get; set; }

        public int AccountLevel { get; set; }

        public bool IsHeader { get; set; }

        public bool IsInactive { get; set; }

        public string ParentAccountId { get; set; }

        public string TaxCodeId { get; set; }

        public decimal OpeningAccountBalance { get; set; }

        public decimal CurrentAccountBalance { get; set; }

        public BankingDetails BankingDetails { get; set; }

        /// <summary>
        /// Explicit implementation: code holding an Account sees IsNew only after casting to
        /// IBaseEntity.
        /// </summary>
        bool IBaseEntity.IsNew => _isNew;

        public void SetIsNew(bool isNew)
        {
            _isNew = isNew;
        }
    }
}
