// Stand-in for Huxley's preferences container service: a named company preference (a field of the CompanyPreference row,
// such as EInvoiceAPPInfo, the key of the partner registered for e-invoicing) changed from the value it holds to a new
// one (null clears it). A preference that does not hold the value being changed is refused, as a stale change.
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPreferencesContainerService
    {
        void ChangeCompanyPreference(string name, string oldValue, string newValue);
    }
}

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class PreferencesContainerService : IPreferencesContainerService
    {
        private readonly CompanyFile _companyFile;

        public PreferencesContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public void ChangeCompanyPreference(string name, string oldValue, string newValue)
        {
            var store = _companyFile.Store;
            lock (store.SyncRoot)
            {
                var row = store.Rows("CompanyPreference").FirstOrDefault() ?? Rows.New(store, "CompanyPreference");
                if (row.GetString(name) != oldValue)
                {
                    var errors = new ValidationErrors(null);
                    errors.Add(ValidationCodes.ValueOutOfRange, name, $"The preference {name} does not hold the value being changed.");
                    errors.ThrowIfAny();
                }
                row.Set(name, newValue);
                row.Set("ChangeCtr", ChangeCounters.Next());
                store.Save();
            }
        }
    }
}
