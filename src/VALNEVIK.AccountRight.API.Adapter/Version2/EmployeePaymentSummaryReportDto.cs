/*
 * Row shape for an employee payment summary report record, holding its identity, employee link and
 * change counter.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  using System;
  using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;

  public class EmployeePaymentSummaryReportDto
  {
    public int RecordID { get; set; }
    public Guid UID { get; set; }
    public CardLinkDto Employee { get; set; }
    public DateTime LastModified { get; set; }
    public byte[] ChangeCtr { get; set; }
  }
}
