// Stand-in for Huxley's account business objects: an account of the chart of accounts, its detailed type and bank details.
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IAccount : IAggregateRoot
    {
        AccountType AccountType { get; set; }

        /// <summary>The number after the type in the display id (1 to 9999).</summary>
        int AccountNumber { get; set; }

        /// <summary>
        /// The display id: "type-number" (e.g. "1-1100"), which sets AccountType and AccountNumber, or, in a company file
        /// that uses alphanumeric account identifiers, any text.
        /// </summary>
        string Identifier { get; set; }

        /// <summary>The detailed type (bank, credit card, ...); setting it sets AccountType to the type's classification.</summary>
        AccountSubType SubType { get; set; }

        /// <summary>The header account above the account (record id); chosen by the number unless identifiers are alphanumeric.</summary>
        int? ParentAccountId { get; set; }

        string AccountName { get; set; }

        string AccountDescription { get; set; }

        bool IsHeader { get; set; }

        bool IsVisible { get; set; }

        Money OpeningBalance { get; }

        /// <summary>Tax code record id; null for none.</summary>
        int? TaxCodeId { get; set; }

        /// <summary>The bank details; null for an account without.</summary>
        IAccountBankDetail BankingDetails { get; set; }
    }

    public interface IAccountBankDetail
    {
        IBankDetails BankDetails { get; }

        string BankCode { get; set; }

        string CompanyTradingName { get; set; }

        bool CreateBankFile { get; set; }

        string DirectEntryUserId { get; set; }

        bool IncludeSelfBalancingTransaction { get; set; }
    }

    public interface IBankDetails
    {
        string AccountName { get; set; }

        string AccountNumber { get; set; }

        string ABAAccountNumber { get; set; }

        string BankNumber { get; set; }

        string Detail1 { get; set; }

        string Detail2 { get; set; }

        string Detail3 { get; set; }
    }

    /// <summary>An account's activity for a month (read through the company file's AccountRegister rows).</summary>
    public interface IAccountRegister : IBusinessObject
    {
    }

    /// <summary>A posted journal transaction (read through the company file's JournalTransaction rows).</summary>
    public interface IJournalTransaction : IBusinessObject
    {
    }

    /// <summary>
    /// An account's detailed type, stored as its code (Account.SubAcctType); any enumeration value of a detailed type
    /// converts to it. The stand-in's codes, by which it knows a type's classification (an enumeration value whose name
    /// is one of these names is known by its name): 1 Bank, 2 AccountReceivable, 3 OtherCurrentAsset, 4 FixedAsset,
    /// 5 OtherAsset (asset); 6 CreditCard, 7 AccountsPayable, 8 OtherCurrentLiability, 9 LongTermLiability,
    /// 10 OtherLiability (liability); 11 Equity, 12 Income, 13 CostOfSales, 14 Expense, 15 OtherIncome, 16 OtherExpense.
    /// </summary>
    public struct AccountSubType : IEquatable<AccountSubType>
    {
        private static readonly (int Code, string Name, AccountType Classification)[] Types =
        {
            (1, "Bank", AccountType.Asset), (2, "AccountReceivable", AccountType.Asset), (3, "OtherCurrentAsset", AccountType.Asset),
            (4, "FixedAsset", AccountType.Asset), (5, "OtherAsset", AccountType.Asset), (6, "CreditCard", AccountType.Liability),
            (7, "AccountsPayable", AccountType.Liability), (8, "OtherCurrentLiability", AccountType.Liability),
            (9, "LongTermLiability", AccountType.Liability), (10, "OtherLiability", AccountType.Liability), (11, "Equity", AccountType.Equity),
            (12, "Income", AccountType.Income), (13, "CostOfSales", AccountType.CostOfSales), (14, "Expense", AccountType.Expense),
            (15, "OtherIncome", AccountType.OtherIncome), (16, "OtherExpense", AccountType.OtherExpense)
        };

        public AccountSubType(int value, string name = null)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; }

        /// <summary>The name of the enumeration value it was made from; null when read from a row.</summary>
        public string Name { get; }

        /// <summary>The classification of the detailed type (by its name when known, else by its code); null for none.</summary>
        public AccountType? Classification
        {
            get
            {
                foreach (var entry in Types)
                    if (Name != null && string.Equals(entry.Name, Name, StringComparison.OrdinalIgnoreCase))
                        return entry.Classification;
                foreach (var entry in Types)
                    if (entry.Code == Value)
                        return entry.Classification;
                return null;
            }
        }

        public static implicit operator AccountSubType(Enum subType)
            => subType == null ? default(AccountSubType) : new AccountSubType(Convert.ToInt32(subType), subType.ToString());

        public static implicit operator AccountSubType(int value) => new AccountSubType(value);

        public static explicit operator int(AccountSubType subType) => subType.Value;

        public static bool operator ==(AccountSubType a, AccountSubType b) => a.Value == b.Value;

        public static bool operator !=(AccountSubType a, AccountSubType b) => a.Value != b.Value;

        public bool Equals(AccountSubType other) => Value == other.Value;

        public override bool Equals(object obj) => obj is AccountSubType other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Name ?? Value.ToString();
    }
}
