using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.RF.API.Core.Models;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Models for API services.
    /// </summary>
    public class ApiRfCompanyDataContext : IRFServiceContext 
    {
        private readonly ICompanyFile _companyFile;
        private ICompany _companyInfo;
        private IIntCompanyPreferences _companyPreferences;
        private IIntCompanySettings _companySettings;

        public ApiRfCompanyDataContext(ICompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        #region Methods

        /// <summary>
        /// Creates a copy of the current data context object.
        /// </summary>
        /// <returns>A clone object of the current object.</returns>
        public object Clone()
        {
            // The clone shares the same company file but none of the cached company info,
            // preferences or settings, so it loads them again on first use. Its HasDisposed starts
            // as false.
            return new ApiRfCompanyDataContext(_companyFile);
        }

        /// <summary>
        /// Marks the data context as disposed.
        /// </summary>
        public void Dispose()
        {
            // This only sets the flag and does not release the company file. Members of this class
            // do not check it and keep working afterwards.
            HasDisposed = true;
        }

        /// <summary>
        /// Creates a service of the given type.
        /// </summary>
        /// <typeparam name="T">The type of the service to create.</typeparam>
        /// <returns>The reference to the service.</returns>
        public T CreateService<T>() where T : class, IServiceBase
        {
            return _companyFile.Application.CreateService<T>(_companyFile);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets company info
        /// </summary>
        public ICompany CompanyInfo
        {
            get
            {
                // The company record with id 1 is loaded once and cached. If the service returns
                // null, nothing is cached and the next read queries again.
                if (_companyInfo == null)
                {
                    var companyService = CreateService<ICompanyService>();
                    _companyInfo = companyService.GetCompanyById(1);
                }
                return _companyInfo;
            }
        }

        /// <summary>
        /// Gets if the data context has been disposed.
        /// </summary>
        public bool HasDisposed { get; private set; }

        /// <summary>
        /// Gets company preferences.
        /// </summary>
        public IIntCompanyPreferences CompanyPreferences
        {
            get
            {
                // If GetPreferences returns an object that does not implement
                // IIntCompanyPreferences, `as` yields null. Nothing is then cached, and every read
                // calls the service again.
                return _companyPreferences ?? 
                    (_companyPreferences = CreateService<ICompanyPreferencesService>().GetPreferences() 
                        as IIntCompanyPreferences);                
            }            
        }

        /// <summary>
        /// Gets company settings.
        /// </summary>
        public IIntCompanySettings CompanySettings 
        {
            get 
            {
                // Works the same way as CompanyPreferences: a result that is not
                // IIntCompanySettings is never cached.
                return _companySettings ?? 
                    (_companySettings = CreateService<ICompanySettingsService>().GetSettings() 
                        as IIntCompanySettings);
            }
        }

        /// <summary>
        /// Gets the product profile of the dependent API company file
        /// </summary>
        public Huxley.API.Configuration.IProductProfile ProductProfile
        {
            // Returns null when there is no company file, while CreateService and the other
            // properties would throw in that case.
            get { return _companyFile == null ? null : _companyFile.ProductProfile; }
        }
        #endregion Properties
    }
}
