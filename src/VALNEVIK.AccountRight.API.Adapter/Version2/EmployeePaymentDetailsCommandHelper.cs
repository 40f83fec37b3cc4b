/*
 * Turns an incoming employee payment-details contract into changes on an existing card aggregate.
 * The input is validated first, and any failure is raised as a ValidationException before the card
 * is touched. Next the payment method and row version are copied onto the card. Bank accounts are
 * written into numbered pay-allocation slots only when the method is electronic. Validation codes
 * raised by the domain layer are translated into API codes that point at the bank account Value
 * field.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  #region

  using System.Collections.Generic;
  using System.Linq;
  using VALNEVIK.AccountRight.API.Adapter.Common;
  using VALNEVIK.AccountRight.API.Core.Base;
  using VALNEVIK.AccountRight.API.Core.Domain.Validation;
  using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
  using VALNEVIK.AccountRight.API.Version2.Contracts;
  using VALNEVIK.Huxley.API;
  using VALNEVIK.Huxley.API.Core.Validation;
  using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
  using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
  using VALNEVIK.Huxley.API.Entities;
  using VALNEVIK.Huxley.API.Services.Entities;
  using AllocationType = VALNEVIK.AccountRight.API.Version2.Contracts.AllocationType;

  #endregion

  public class EmployeePaymentDetailsCommandHelper : CommandHelperBase2<ICard, EmployeePaymentDetails, ICardService, ICommandContext>
  {
    public EmployeePaymentDetailsCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
      : base(requestLogWriter, commandContext)
    {
    }

    /// <summary>
    /// The aggregate passed in is cast to IEmployee, so callers must supply an employee card.
    /// </summary>
    public override ICard MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, EmployeePaymentDetails apiEntity, ICard huxleyAggregate, params object[] args)
    {
      var validationResults = Validate(apiEntity);

      if (validationResults.Any())
      {
        throw new ValidationException(validationResults);
      }

      var huxleyCard = (IEmployee)huxleyAggregate;

      huxleyCard.PaymentMethod = apiEntity.PaymentMethod;
      // The API row version is converted back to the byte-array change counter used for
      // concurrency on the card.
      huxleyCard.ChangeCtr = apiEntity.RowVersion.ToBytes();

      // For non-electronic methods the existing pay allocations are left as they are.
      if (huxleyCard.PaymentMethod == PayMethod.Electronic)
      {
        MapPaymentDetails(apiCompanyFile, apiEntity, huxleyCard);
      }

      return huxleyCard;
    }

    /// <summary>
    /// Pay allocations are keyed 1, 2, 3 and line up with the BankAccounts array at index key minus
    /// one.
    /// </summary>
    internal static void MapPaymentDetails(ApiCompanyFile apiCompanyFile, EmployeePaymentDetails apiEntity, IEmployee employee)
    {
      var cardService = apiCompanyFile.CreateService<ICardService>();
      var bankAccountsCount = apiEntity.BankAccounts.Count();

      // Slots that already exist are reused and overwritten, and missing slots are created through
      // the card service.
      for (var i = 1; i <= bankAccountsCount; i++)
      {
        if (!employee.PayAllocations.ContainsKey(i))
        {
          employee.PayAllocations.Add(i, cardService.GetNewEmployeePayAllocation());
        }

        var bankAccount = apiEntity.BankAccounts[i - 1];
        var payAllocation = employee.PayAllocations[i];

        payAllocation.AllocationType = bankAccount.Unit.MapToAllocationType();
        // A null Value is stored as 0.
        payAllocation.AllocationAmount = bankAccount.Value.GetValueOrDefault();
        payAllocation.BankingDetails.BankNumber = bankAccount.BSBNumber;
        payAllocation.BankingDetails.ABAAccountNumber = bankAccount.BankAccountNumber;
        payAllocation.BankingDetails.AccountName = bankAccount.BankAccountName.ToUpper();
        // Every allocation receives the same statement text as Detail1, upper-cased like the
        // account name.
        payAllocation.BankingDetails.Detail1 = apiEntity.BankStatementText.Maybe(s => s.ToUpper(), null);
      }

      // Slots beyond the supplied count, up to 3, are removed. For example, two accounts sent
      // against a card holding slots 1–3 leaves slots 1 and 2 and drops slot 3.
      for (var i = bankAccountsCount + 1; i <= 3; i++)
      {
        if (employee.PayAllocations.ContainsKey(i))
        {
          employee.PayAllocations.Remove(i);
        }
      }
    }

    #region Validation

    #region Private methods

    /// <summary>
    /// Rules apply only to the electronic method, and any other method returns an empty set. Only
    /// the last account's unit and value are checked.
    /// </summary>
    private IEnumerable<ValidationResult> Validate(EmployeePaymentDetails apiEntity)
    {
      const int oneHundredPercent = 100;
      var result = Enumerable.Empty<ValidationResult>();

      if (apiEntity.PaymentMethod == PaymentMethod.Electronic)
      {
        if (apiEntity.BankAccounts == null || !apiEntity.BankAccounts.Any())
        {
          result = result.Concat(new[] { ValidationErrorCodes.RequiredFieldMissing.AsError().WithSeverity().WithMessage("At least one BankAccount is required when 'PaymentMethod: Electronic'").AndDetails(JSonPath.PathFor<EmployeePaymentDetails, BankAccount[]>(r => r.BankAccounts)).AsResult() });
        }
        else
        {
          var count = apiEntity.BankAccounts.Count();
          var lastBankAccount = apiEntity.BankAccounts.Last();

          switch (count)
          {
            case 1:
              // A single account must be Percent with Value 100. For example, Percent 50 or
              // Dollars 100 produces BankingDetailsMultipleFailure.
              if (lastBankAccount.Unit != AllocationType.Percent || lastBankAccount.Value != oneHundredPercent)
              {
                result = result.Concat(new[] { ValidationErrorCodes.BankingDetailsMultipleFailure.AsError().WithSeverity().AndDetails(JSonPath.PathFor<EmployeePaymentDetails, BankAccount[]>(r => r.BankAccounts)).AsResult() });
              }

              break;

            case 2:
            case 3:
              // With two or three accounts the last one must be Remainder. Earlier accounts are
              // not checked here.
              if (lastBankAccount.Unit != AllocationType.Remainder)
              {
                result = result.Concat(new[] { ValidationErrorCodes.BankingDetailsMultipleLastAccountRemainder.AsError().WithSeverity().AndDetails(JSonPath.PathFor<EmployeePaymentDetails, BankAccount[]>(r => r.BankAccounts)).AsResult() });
              }

              break;

            default:
              // Four or more accounts are rejected. MapPaymentDetails clears slots only up to 3,
              // so this limit matters there.
              result = result.Concat(new[] { ValidationErrorCodes.BankingDetailsMultipleMaximumLimit.AsError().WithSeverity().AndDetails(JSonPath.PathFor<EmployeePaymentDetails, BankAccount[]>(r => r.BankAccounts)).AsResult() });
              break;
          }
        }
      }

      return result;
    }

    #endregion

    public override ValidationResult TranslateHuxleyValidation(IValidationResult result, EmployeePaymentDetails entity)
    {
      switch (result.Code)
      {
        case ValidationCodes.ValueNegativeOrZero:
          return ValidationErrorCodes.ValueOutOfRange.AsError().WithSeverity().AndDetails(JSonPath.PathFor<BankAccount, decimal?>(c => c.Value)).AsResult();

        case ValidationCodes.ValueZeroAfterApplyingPercentage:
          return ValidationErrorCodes.ValueLessThanExpected.AsError().WithSeverity().AndDetails(JSonPath.PathFor<BankAccount, decimal?>(c => c.Value)).AsResult();
      }

      // Any other code falls back to the base translation.
      return base.TranslateHuxleyValidation(result, entity);
    }

    #endregion
  }
}
