// Stand-in for Huxley's business object service: create, load, save and delete one kind of business object, and the
// company preferences and settings services (services a forms data context creates are IServiceBase).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Core
{
    /// <summary>
    /// The stand-in's validation raises errors only (no warnings), so warningsAsErrors changes nothing it does.
    /// </summary>
    public interface IBusinessObjectService<T>
    {
        /// <summary>A new, unsaved object with its defaults.</summary>
        T GetNewItem();

        /// <summary>The saved object with the record id; null when there is none.</summary>
        T GetItemById(int id);

        IEnumerable<T> GetAllItems();

        /// <summary>Validates and saves a new object; returns it as saved.</summary>
        T InsertItem(T item, bool warningsAsErrors = false);

        /// <summary>Validates and saves a changed object; a stale ChangeCtr raises HuxleyDataChangedConflictException.</summary>
        void UpdateItem(T item, bool warningsAsErrors = false);

        void DeleteItem(int id, bool warningsAsErrors = false);
    }

    /// <summary>A business service that a forms data context creates.</summary>
    public interface IServiceBase
    {
    }

    public interface ICompanyPreferencesService : IServiceBase
    {
        ICompanyPreferences GetPreferences();
    }

    public interface ICompanySettingsService : IServiceBase
    {
        /// <summary>The settings; also an IIntCompanySettings.</summary>
        ICompanySettings GetSettings();
    }
}

namespace VALNEVIK.Huxley.API.Services.Core
{
    /// <summary>A service that prepares a new container of objects to save together.</summary>
    public interface IObjectContainerBusinessService<TContainer>
    {
        VALNEVIK.Huxley.ApplicationServices.Container.CompositeObjectContainer<TContainer> GetCompositeObjectNewContainer(object resetParameters = null);
    }
}
