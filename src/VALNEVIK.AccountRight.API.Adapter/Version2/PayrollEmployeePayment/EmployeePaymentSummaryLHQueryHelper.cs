namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Services.PayrollAU;
    using System.Web.Http.OData.Query;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
    using VALNEVIK.AccountRight.API.Version2.Contracts;

    /// <summary>
    /// The employee payment summary lodgement history query helper.
    /// </summary>
    public partial class EmployeePaymentSummaryLHQueryHelper : ICustomerFormQueryHelper<EmployeePaymentSummaryLH>
    {
        /// <summary>
        /// The api request context.
        /// </summary>
        /// <value>The api request context.</value>
        public IApiRequestContext ApiRequestContext { get; set; }
    }
}
