using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    /// <summary>
    /// Defines an interface for the query parameter validator with company file.
    /// </summary>
    /// <seealso cref="VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.IQueryParameterValidator" />
    public interface IQueryParameterWithCompanyFileValidator : IQueryParameterValidator
    {
        /// <summary>
        /// Initializes the specified API company file.
        /// </summary>
        /// <param name="apiCompanyFile">The API company file.</param>
        void Initialize(ApiCompanyFile apiCompanyFile);
    }
}
