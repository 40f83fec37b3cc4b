// Stand-in for Huxley's account business objects: an account and its bank details.
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class AccountObject : BusinessObjectBase, IAccount
    {
        public AccountType AccountType { get; set; }

        public int AccountNumber { get; set; }

        public string AccountName { get; set; }

        public string AccountDescription { get; set; }

        public bool IsHeader { get; set; }

        public bool IsVisible { get; set; } = true;

        public Money OpeningBalance { get; } = new Money();

        public int? TaxCodeId { get; set; }

        public IAccountBankDetail BankingDetails { get; set; }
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
