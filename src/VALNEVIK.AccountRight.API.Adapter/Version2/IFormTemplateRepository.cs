using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The form templates of a company file, as the invoice email operation reads them.
    /// </summary>
    public interface IFormTemplateRepository : IReadableRepository<IApiCompanyFile, FormTemplate, string>
    {
    }
}
