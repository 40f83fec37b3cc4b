using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public interface ICompanyFileInstantiator
    {
        /// <summary>
        /// Opens the company file that the context names and logs in with its credentials; null when the login fails.
        /// </summary>
        IApiCompanyFile CreateCompanyFileInstance(CompanyFileConnectionContext context);
    }
}
