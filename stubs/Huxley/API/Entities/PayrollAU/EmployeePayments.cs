// Stand-in for Huxley's employee payment business objects: a pay of an employee (IEmployeePaymentEvent: a BusinessEvent row
// of Type 27 {RecordId, Uid, ChangeCtr, LastModified, CardId (the employee), AccountId (paid from), DateOccurred (paid on),
// PayPeriodStart, PayPeriodEnd, Description (the cheque number), CachedAmount (the net pay), Memo}, whose lines are PayLine
// rows {RecordId, BusinessEventId, EmployeeId, PayrollCategoryId, PayDate, Hours, Amount (positive)}) and an employee's
// payment summary of a payroll year (IEmployeePaymentSummary: an EmployeePaymentSummary row, see EmployeePaymentSummaryService).
// The adapter names them as the aggregates of the repositories that print their forms; it neither loads nor saves them.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface IEmployeePaymentEvent : IAggregateRoot
    {
    }

    public interface IEmployeePaymentSummary : IAggregateRoot
    {
    }

    /// <summary>What an employee's payment summary is: its payroll year, whether it is the original or an amendment, and
    /// whether the employee's employment has ended.</summary>
    public interface IEmployeePaymentSummaryAdditionalInfo
    {
        Guid EmployeePaymentSummaryGuid { get; }

        int PayrollYear { get; }

        bool IsOriginal { get; }

        bool IsTerminated { get; }
    }
}
