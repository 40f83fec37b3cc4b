// Stand-in for Huxley's account business objects: an account of the chart of accounts and its bank details.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IAccount : IAggregateRoot
    {
        AccountType AccountType { get; set; }

        /// <summary>The number after the type in the display id (1 to 9999).</summary>
        int AccountNumber { get; set; }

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
}
