/*
 * Reads employee payment details. Employee rows and bank-account rows are fetched separately with
 * the same filter. The bank rows are grouped by card, then attached to each employee in allocation
 * order. A single entity is selected by the card's Uid.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using VALNEVIK.AccountRight.API.Adapter.Common;
  using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
  using VALNEVIK.AccountRight.API.Version2.Contracts;
  using VALNEVIK.Huxley.API.Entities;
  using VALNEVIK.Huxley.API.Services.Entities;
  using VALNEVIK.Huxley.Domain.LLBLGen;
  using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
  using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
  using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
  using SD.LLBLGen.Pro.ORMSupportClasses;
  using AllocationType = VALNEVIK.AccountRight.API.Version2.Contracts.AllocationType;

  public partial class EmployeePaymentDetailsRepositoryQueryHelperEx : QueryHelperEx<EmployeePaymentDetails>
  {
    public EmployeePaymentDetailsRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
      : base(requestLogWriter)
    {
    }

    protected override IPredicate GetSingleEntityPredicate(Guid id)
    {
      return CardFields.Uid == id;
    }

    protected override IEnumerable<EmployeePaymentDetails> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
    {
      List<EmployeePaymentDetailsDto> employees;
      Dictionary<int, List<BankAccountDto>> bankAccounts;

      // Both queries run on one adapter. Their results are materialised with ToList or
      // ToDictionary before the adapter is disposed, which lets the lazy Select below run safely
      // afterwards.
      using (var apiAdapter = new ApiAdapter(apiCompanyFile))
      {
        employees = apiAdapter.FetchQuery<EmployeePaymentDetailsDto>(GetEntitiesQuery(filterPredicate)).ToList();
        bankAccounts = apiAdapter.FetchQuery<BankAccountDto>(BankingDetailsQuery(filterPredicate)).GroupBy(c => c.CardId).ToDictionary(g => g.Key, g => g.ToList());
      }

      return employees.Select(c =>
      {
        var employeePaymentDetails = new EmployeePaymentDetails
        {
          UID = c.UID,
          Employee = c.Employee.ConvertToCardLink<EmployeeLink>(),
          PaymentMethod = (PaymentMethod)(c.PaymentMethod ?? 0),
          RowVersion = c.ChangeCtr.ToLong()
        };

        // Employees with no bank rows keep BankAccounts and BankStatementText unset.
        if (bankAccounts.ContainsKey(c.CardId))
        {
          MapBankAccounts(employeePaymentDetails, bankAccounts[c.CardId]);
        }

        return employeePaymentDetails;
      });
    }

    private void MapBankAccounts(EmployeePaymentDetails employeePaymentDetails, List<BankAccountDto> bankAccounts)
    {
      // The projection is lazy and runs only in the ToArray call below.
      var bankAccountMapper = bankAccounts.OrderBy(c => c.AllocationIndex).Select(c => new BankAccount
      {
        BSBNumber = c.BSBNumber,
        BankAccountNumber = c.BankAccountNumber,
        BankAccountName = c.BankAccountName,
        Value = c.AllocationAmount,
        Unit = GetAllocationType(c.AllocationType, c.AllocationAmount, c.AllocationIndex, bankAccounts.Count)
      });

      if (bankAccounts.Any())
      {
        employeePaymentDetails.BankAccounts = bankAccountMapper.ToArray();
        // Statement text comes from the first row in fetched order, not from the one with the
        // lowest AllocationIndex.
        employeePaymentDetails.BankStatementText = bankAccounts[0].StatementText;
      }
    }

    /// <summary>
    /// Marks the last account as Remainder when there is more than one account, so it assumes the
    /// indexes run 1 to numberOfAccounts. For example, three accounts at indexes 1, 2 and 3 give
    /// Remainder at index 3. A single account keeps its stored type.
    /// </summary>
    internal static AllocationType GetAllocationType(Huxley.API.Entities.AllocationType allocationType, decimal allocationAmount, int allocationIndex, int numberOfAccounts)
    {
      if (numberOfAccounts > 1 && allocationIndex == numberOfAccounts)
      {
        return AllocationType.Remainder;
      }

      return allocationType.MapToApiAllocationType();
    }
  }
}
