/*
 * Accounting settings with a string id: the current financial year, the last month of that year
 * and the conversion date.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class AccountingProperties : IEntity<string>
    {
        public string Id { get; set; }

        public long RowVersion { get; set; }

        public int CurrentFinancialYear { get; set; }

        public int LastMonthFinancialYear { get; set; }

        /// <summary>
        /// Not nullable, so when never set it holds DateTime.MinValue.
        /// </summary>
        public DateTime ConversionDate { get; set; }
    }
}
