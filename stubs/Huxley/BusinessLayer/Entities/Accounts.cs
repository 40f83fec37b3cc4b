// Stand-in for Huxley's account business objects: an account and its bank details.
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class AccountObject : BusinessObjectBase, ISAPIAccount
    {
        private static readonly Regex NumberedIdentifier = new Regex(@"^\s*([1-9])-(\d{1,4})\s*$");

        private AccountType _accountType;
        private int _accountNumber;
        private string _identifier;
        private AccountSubType _subType;

        public AccountType AccountType
        {
            get => _accountType;
            set
            {
                _accountType = value;
                ForgetNumberedIdentifier();
            }
        }

        public int AccountNumber
        {
            get => _accountNumber;
            set
            {
                _accountNumber = value;
                ForgetNumberedIdentifier();
            }
        }

        /// <summary>The identifier set, or "type-number" when none was set (or it was a numbered one that has changed since).</summary>
        public string Identifier
        {
            get => _identifier ?? AccountUtilityFormat(_accountType, _accountNumber);
            set
            {
                var match = value == null ? null : NumberedIdentifier.Match(value);
                if (match != null && match.Success)
                {
                    _accountType = (AccountType)int.Parse(match.Groups[1].Value);
                    _accountNumber = int.Parse(match.Groups[2].Value);
                }
                _identifier = value;
            }
        }

        public AccountSubType SubType
        {
            get => _subType;
            set
            {
                _subType = value;
                SubTypeAssigned = true;
                if (value.Classification is AccountType classification && classification != _accountType)
                    AccountType = classification;
            }
        }

        /// <summary>The detailed type was set since the account was read (not only read from its row).</summary>
        internal bool SubTypeAssigned { get; private set; }

        public int? ParentAccountId { get; set; }

        public string AccountName { get; set; }

        public string AccountDescription { get; set; }

        public bool IsHeader { get; set; }

        public bool IsVisible { get; set; } = true;

        public Money OpeningBalance { get; } = new Money();

        public int? TaxCodeId { get; set; }

        public IAccountBankDetail BankingDetails { get; set; }

        /// <summary>Sets the identifier and detailed type read from a row without changing the type and number read from it.</summary>
        internal void Load(string identifier, AccountSubType subType)
        {
            _identifier = identifier;
            _subType = subType;
        }

        internal static bool IsNumberedIdentifier(string identifier) => identifier != null && NumberedIdentifier.IsMatch(identifier);

        private static string AccountUtilityFormat(AccountType type, int number) => $"{(int)type}-{number:D4}";

        private void ForgetNumberedIdentifier()
        {
            if (IsNumberedIdentifier(_identifier))
                _identifier = null;
        }
    }

    internal sealed class AccountBankDetailObject : IAccountBankDetail
    {
        public IBankDetails BankDetails { get; } = new BankDetailsObject();

        public string BankCode { get; set; }

        public string CompanyTradingName { get; set; }

        public bool CreateBankFile { get; set; }

        public string DirectEntryUserId { get; set; }

        public bool IncludeSelfBalancingTransaction { get; set; }
    }

    internal sealed class BankDetailsObject : IBankDetails
    {
        public string AccountName { get; set; }

        public string AccountNumber { get; set; }

        public string ABAAccountNumber { get; set; }

        public string BankNumber { get; set; }

        public string Detail1 { get; set; }

        public string Detail2 { get; set; }

        public string Detail3 { get; set; }
    }
}
