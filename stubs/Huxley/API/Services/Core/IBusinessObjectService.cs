// Stand-in for Huxley's business object service: create, load, save and delete one kind of business object.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Services.Core
{
    public interface IBusinessObjectService<T>
    {
        /// <summary>A new, unsaved object with its defaults.</summary>
        T GetNewItem();

        /// <summary>The saved object with the record id; null when there is none.</summary>
        T GetItemById(int id);

        IEnumerable<T> GetAllItems();

        /// <summary>Validates and saves a new object; returns it as saved.</summary>
        T InsertItem(T item);

        /// <summary>Validates and saves a changed object; a stale ChangeCtr raises HuxleyDataChangedConflictException.</summary>
        void UpdateItem(T item);

        void DeleteItem(int id);
    }
}
