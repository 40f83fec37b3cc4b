using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{

    /// <summary>
    /// Interface for the Timesheet Repository Command Helper.
    /// </summary>
    public interface ITimesheetRepositoryCommandHelper
    {
        /// <summary>
        /// Updates Timesheets.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="request">The timesheet in request.</param>
        /// <param name="operationContext">The operation context.</param>
        /// <returns>Timesheet object.</returns>
        Timesheet Update(ApiCompanyFile companyFile, Timesheet request, OperationContext operationContext);
    }
}
