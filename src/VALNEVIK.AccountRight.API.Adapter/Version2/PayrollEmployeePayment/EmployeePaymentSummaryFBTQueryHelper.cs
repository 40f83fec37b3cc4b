/*
 * Supplies the query helper for the FBT payment summary repository; this part of the class holds
 * only the request context that ICustomerFormQueryHelper requires.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    public partial class EmployeePaymentSummaryFBTQueryHelper : ICustomerFormQueryHelper<EmployeePaymentSummaryFBT>
    {
        #region ICustomerFormQueryHelper Members

        public IApiRequestContext ApiRequestContext { get; set; }

        #endregion
    }
}
