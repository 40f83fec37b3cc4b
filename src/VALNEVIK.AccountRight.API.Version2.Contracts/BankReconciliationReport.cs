/*
 * Carries a printed bank reconciliation report: header text, balances and footer lines as
 * preformatted strings, followed by the account groups it lists.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The bank reconciliation report of an account as of a date, its figures formatted for printing.
    /// </summary>
    public class BankReconciliationReport : BaseEntity2, IEntityUid
    {
        /// <summary>
        /// Has a UID but no RowVersion, unlike most entities here.
        /// </summary>
        public Guid UID { get; set; }

        public string CompanyName { get; set; }

        public string Address { get; set; }

        public string Account { get; set; }

        /// <summary>
        /// Dates and amounts are strings, so no parsing or arithmetic is done on them here.
        /// </summary>
        public string BankStatementDate { get; set; }

        public string LastReconciledDate { get; set; }

        public string LastReconciledBalance { get; set; }

        public string BalanceOnBankStatementDate { get; set; }

        public string FooterLine1 { get; set; }

        public string FooterLine1Amount { get; set; }

        public string FooterSubTotal { get; set; }

        public string FooterLine2 { get; set; }

        public string FooterLine2Amount { get; set; }

        public string ExpectedBalanceOnStatement { get; set; }

        /// <summary>
        /// Not initialised, so it stays null until set.
        /// </summary>
        public List<BankReconciliationAccountGroup> BankReconciliationAccountGroupList { get; set; }
    }
}
