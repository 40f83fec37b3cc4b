/*
 * Flat shapes filled by the payment-details queries. EmployeePaymentDetailsDto holds one row per
 * employee card. BankAccountDto holds one row per allocation, joined to its employee through
 * CardId.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using System;
  using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
  using VALNEVIK.Huxley.API.Entities;

  public class EmployeePaymentDetailsDto
  {
    public int CardId { get; set; }
    public byte[] ChangeCtr { get; set; }
    public Guid UID { get; set; }
    public DateTime LastModified { get; set; }
    public CardLinkDto Employee { get; set; }
    /// <summary>
    /// This value is nullable, and readers treat null as 0.
    /// </summary>
    public int? PaymentMethod { get; set; }
  }

  public class BankAccountDto
  {
    public int CardId { get; set; }
    public string BSBNumber { get; set; }
    public string BankAccountNumber { get; set; }
    public string BankAccountName { get; set; }
    public string StatementText { get; set; }
    public decimal AllocationAmount { get; set; }
    public AllocationType AllocationType { get; set; }
    /// <summary>
    /// This is the position of the allocation within the employee's accounts. It is used to order
    /// the accounts and to detect the last one.
    /// </summary>
    public int AllocationIndex { get; set; }
  }
}
