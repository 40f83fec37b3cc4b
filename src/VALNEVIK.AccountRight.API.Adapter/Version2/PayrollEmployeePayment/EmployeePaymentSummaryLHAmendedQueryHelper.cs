/*
 * Supplies the query helper for the amended LH payment summary; this part of the class holds only
 * the request context property that ICustomerFormQueryHelper requires.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    public partial class EmployeePaymentSummaryLHAmendedQueryHelper : ICustomerFormQueryHelper<EmployeePaymentSummaryLHAmended>
    {
        #region ICustomerFormQueryHelper Members

        public IApiRequestContext ApiRequestContext { get; set; }

        #endregion
    }
}
