/*
 * Warns when a transaction date falls before AccountingProperties.StartOfFinancialYear. It yields
 * at most one ItemOnInactivePeriodNotAllowed result at Caution severity, with fullPath as its
 * details. A date equal to the start of the financial year yields nothing.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class TransactionDateValidator
    {
        private const string DateIsInAPriorFinancialYearMessage =
            "The date you've selected is in a prior financial year. Talk to your advisor before doing this.";

        public static IEnumerable<ValidationResult> ValidateTransactionDateIsNotBeforeFinancialYear(DateTime transactionDate,
            Func<IAccountingProperties> GetAccountingProperties, string fullPath)
        {
            // Because the method is an iterator, none of its body runs until the returned sequence
            // is enumerated. That includes this delegate, which runs again on each enumeration.
            var accountingProperties = GetAccountingProperties();

            if (transactionDate < accountingProperties.StartOfFinancialYear)
            {
                yield return ValidationErrorCodes.ItemOnInactivePeriodNotAllowed
                    .AsError().WithSeverity(Severity.Caution).WithMessage(DateIsInAPriorFinancialYearMessage).AndDetails(fullPath).AsResult();
            }
        }
    }
}
