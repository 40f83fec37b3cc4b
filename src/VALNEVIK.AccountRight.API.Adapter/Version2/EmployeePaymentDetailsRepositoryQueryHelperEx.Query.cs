/*
 * Reads employees' payment details. GetPrimaryKeyQuery finds one employee card by UID,
 * GetEntitiesQuery lists employee cards with the payment method from their payroll details, and
 * BankingDetailsQuery lists the bank allocations of those employees. Both list queries keep only
 * cards of the Employee type, add the caller's filter and then let the OData helpers extend the
 * joins and the where clause. The allocation rows carry CardId so they can be matched to the card
 * rows.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using System;
  using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
  using VALNEVIK.Huxley.API.Enums;
  using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
  using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
  using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
  using SD.LLBLGen.Pro.ORMSupportClasses;
  using SD.LLBLGen.Pro.QuerySpec;
  using HuxleyAllocationType = VALNEVIK.Huxley.API.Entities.AllocationType;

  public partial class EmployeePaymentDetailsRepositoryQueryHelperEx
  {
    protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
    {
      // A UID of a card that is not an employee finds nothing. Guid.Parse throws FormatException
      // on a malformed key.
      return Common.Extensions.PrimaryKeyQuery<CardEntity>(CardFields.Uid == Guid.Parse(surrogateKey) & CardFields.CardType == (int)CardType.Employee);
    }

    /// <summary>The employee cards the filter selects, with their payroll details' payment method.</summary>
    private DynamicQuery<EmployeePaymentDetailsDto> GetEntitiesQuery(IPredicate filterPredicate)
    {
      var factory = new QueryFactory();
      // The payroll details are left joined, so an employee card with no payroll details row is
      // still listed, with PaymentMethod null; hence the int? type. The Employee link and the
      // record's own UID are read from the same card row.
      var query = factory.Create()
        .From(factory.Card
          .LeftJoin(factory.EmployeePayrollDetail).On(EmployeePayrollDetailFields.EmployeeId == CardFields.RecordId)
          .Call(x => AppendODataRelatedJoins(factory, x)))
        .Select(() => new EmployeePaymentDetailsDto
        {
          CardId = CardFields.RecordId.ToValue<int>(),
          ChangeCtr = CardFields.ChangeCtr.ToValue<byte[]>(),
          UID = CardFields.Uid.ToValue<Guid>(),
          LastModified = CardFields.LastModified.ToValue<DateTime>(),
          Employee = new CardLinkDto
          {
            UID = CardFields.Uid.ToValue<Guid?>(),
            Name = CardFields.Name.ToValue<string>(),
            Name2 = CardFields.Name2.ToValue<string>(),
            Company = CardFields.CompanyName.ToValue<string>(),
            IsIndividual = CardFields.IsIndividual.ToValue<bool?>(),
            DisplayID = CardFields.CardIdentifier.ToValue<string>()
          },
          PaymentMethod = EmployeePayrollDetailFields.PaymentMethod.ToValue<int?>()
        })
        .Where(CardFields.CardType == (int)CardType.Employee);
      query.AndWhere(filterPredicate);
      // AppendODataRelatedWhereFilter receives the query only after the type condition and the
      // caller's filter are in place, and its result is what gets returned.
      return AppendODataRelatedWhereFilter(query);
    }

    /// <summary>The bank accounts the pay of the employees the filter selects goes to.</summary>
    private DynamicQuery<BankAccountDto> BankingDetailsQuery(IPredicate filterPredicate)
    {
      var factory = new QueryFactory();
      // Starts from the allocations, so each EmployeePayAllocation row becomes one output row. An
      // employee with several allocations gives several rows, and one with none gives none. The
      // inner joins drop allocations whose card or banking detail row is missing. No order is set,
      // and AllocationIndex is returned so that rows can be placed by it.
      var query = factory.Create()
        .From(factory.EmployeePayAllocation
          .InnerJoin(factory.Card).On(CardFields.RecordId == EmployeePayAllocationFields.EmployeeId)
          .InnerJoin(factory.BankingDetail).On(BankingDetailFields.RecordId == EmployeePayAllocationFields.BankingDetailId)
          .Call(x => AppendODataRelatedJoins(factory, x)))
        .Select(() => new BankAccountDto
        {
          CardId = EmployeePayAllocationFields.EmployeeId.ToValue<int>(),
          BSBNumber = BankingDetailFields.BankNumber.ToValue<string>(),
          BankAccountNumber = BankingDetailFields.AbaaccountNumber.ToValue<string>(),
          BankAccountName = BankingDetailFields.AccountName.ToValue<string>(),
          StatementText = BankingDetailFields.Detail1.ToValue<string>(),
          AllocationAmount = EmployeePayAllocationFields.AllocationAmount.ToValue<decimal>(),
          AllocationType = EmployeePayAllocationFields.AllocationType.ToValue<HuxleyAllocationType>(),
          AllocationIndex = EmployeePayAllocationFields.AllocationIndex.ToValue<int>()
        })
        .Where(CardFields.CardType == (int)CardType.Employee);
      query.AndWhere(filterPredicate);
      return AppendODataRelatedWhereFilter(query);
    }
  }
}
