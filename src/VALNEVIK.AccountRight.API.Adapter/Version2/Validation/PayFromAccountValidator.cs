/*
 * Checks the pay-from choice of an entity that implements IPayFromAccount and returns at most one
 * ValidationResult. For PayFrom.Account it requires a linked account whose UID is a key in the
 * account lookup. For PayFrom.ElectronicPayment it requires the company to have an electronic
 * payments account id and, when a linked account is found, that the account is that one. Both
 * lookups are Lazy, so each is built only when a branch reads it, and any other PayFrom value
 * gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.Utilities.Reflection;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class PayFromAccountValidator
    {
        public static IEnumerable<ValidationResult> Validate(IPayFromAccount apiEntity,
            Lazy<int?> electronicPaymentsAccountId, Lazy<IDictionary<Guid, ILookup>> accountsLookup, string fullPath)
        {
            switch (apiEntity.PayFrom)
            {
                case PayFrom.Account:
                {
                    if (apiEntity.Account == null)
                    {
                        return new[]
                        {
                            new ValidationResult(ValidationErrorCodes.Account_Required_For_Contact, fullPath)
                        };
                    }

                    if (!accountsLookup.Value.ContainsKey(apiEntity.Account.UID))
                    {
                        // The error path points at the link's UID member: fullPath joined with the
                        // name that ObjectDescriber.GetName reads from the AccountLink UID
                        // expression.
                        var propertyPath = JSonPath.PathCombine(fullPath,
                            ObjectDescriber.GetName<AccountLink, Guid>(
                                (AccountLink al) => al.UID));

                        return new[]
                        {
                            new ValidationResult(ValidationErrorCodes.Invalid_Link, propertyPath)
                        };
                    }
                    break;
                }
                case PayFrom.ElectronicPayment:
                    {
                        var electronicPaymentsId = electronicPaymentsAccountId.Value;

                        // A null electronic payments account id rejects any ElectronicPayment
                        // choice before the linked account is examined.
                        if (electronicPaymentsId == null)
                        {
                            return new[]
                            {
                                new ValidationResult(ValidationErrorCodes.Account_Payment_No_MultiCurrency,
                                fullPath)
                            };
                        }

                        // A linked account that is missing from the lookup is not rejected here;
                        // only a found account whose Id differs from the electronic payments id
                        // fails.
                        if (apiEntity.Account != null && accountsLookup.Value.TryGetValue(apiEntity.Account.UID, out var account) && electronicPaymentsId != account.Id)
                        {
                            return new[]
                            {
                                new ValidationResult(ValidationErrorCodes.Account_Payment_Account_MustBe_Electronic_Payments_Account,
                                fullPath)
                            };
                        }
                        break;
                    }
        }

            return Enumerable.Empty<ValidationResult>();
        }
        }
}
