/*
 * Exposes company preference entities as ICompanyPreferences through a shared repository base,
 * which receives a query helper and the request log writer.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

    internal class CompanyPreferencesRepository : ReadableAccountRightRepository2<ICompanyPreferences, CompanyPreferenceEntity, CompanyPreferences>
    {
        /// <summary>
        /// Builds the default query helper from the same log writer it passes to the base, so both
        /// use one writer.
        /// </summary>
        public CompanyPreferencesRepository(IApiRequestLogWriter requestLogWriter)
            : this(new CompanyPreferencesRepositoryQueryHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Takes any helper for these entity types, so other query logic can be supplied in place
        /// of the default.
        /// </summary>
        internal CompanyPreferencesRepository(IRepositoryQueryHelper2<CompanyPreferenceEntity, CompanyPreferences> queryHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
        }
    }
}
