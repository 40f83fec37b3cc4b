/*
 * Requires a contact on a spend money transaction that pays by electronic payment, returning one
 * result at fullPath or an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class SpendMoneyTxnValidator
    {
        public static IEnumerable<ValidationResult> ValidateContactIsNotNullWhenAccountIsElectronicPayment(SpendMoneyTxn spendMoneyTxn, Lazy<int?> electronicPaymentsAccountId, Lazy<IDictionary<Guid, ILookup>> accountsLookup, string fullPath)
        {
            // The error is raised when Contact is null and either PayFrom is ElectronicPayment
            // (Maybe gets false as its fallback) or the linked account is found in the lookup and
            // carries the company's electronic payments account id; the Lazy values are read only
            // when the PayFrom test is false.
            if(spendMoneyTxn.Contact == null &&
                ((spendMoneyTxn.Maybe(t => t.PayFrom == PayFrom.ElectronicPayment, false) ||
                (spendMoneyTxn.Account != null && electronicPaymentsAccountId.Value != null &&
                 accountsLookup.Value.TryGetValue(spendMoneyTxn.Account.UID, out var account) &&
                 electronicPaymentsAccountId.Value.Value == account.Id))))
            {
                return new[] { new ValidationResult(ValidationErrorCodes.Account_Payment_NoContact_With_ElectronicPayments_Account, fullPath)};
            }
            return Enumerable.Empty<ValidationResult>();
        }
    }
}
