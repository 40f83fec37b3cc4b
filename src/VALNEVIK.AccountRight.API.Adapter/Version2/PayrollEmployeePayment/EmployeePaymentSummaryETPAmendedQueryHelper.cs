/*
 * Supplies the query helper for the amended ETP payment summary repository; this part of the class
 * holds only the request context property that ICustomerFormQueryHelper requires.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.RF.API.FormTemplates;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    public partial class EmployeePaymentSummaryETPAmendedQueryHelper : ICustomerFormQueryHelper<EmployeePaymentSummaryETPAmended>
    {
        #region ICustomerFormQueryHelper Members

        public IApiRequestContext ApiRequestContext { get; set; }

        #endregion
    }
}
