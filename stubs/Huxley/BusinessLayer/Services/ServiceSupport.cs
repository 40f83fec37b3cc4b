// Stand-in support for Huxley's business services: change counters, validation results, and the common
// create/load/save/delete of an aggregate stored as a main row (plus rows that belong to it) of the company file.
// Every save sets the main row's RecordId (new), Uid (new: the object's UID when set and free, else a new one),
// ChangeCtr and LastModified (local time).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>Change counters (row versions): 8 bytes, big-endian, larger on every save.</summary>
    internal static class ChangeCounters
    {
        private static long _last;

        public static byte[] Next()
        {
            long next, last;
            do
            {
                last = Interlocked.Read(ref _last);
                next = Math.Max(last + 1, DateTime.UtcNow.Ticks);
            }
            while (Interlocked.CompareExchange(ref _last, next, last) != last);

            var bytes = new byte[8];
            for (var i = 7; i >= 0; i--, next >>= 8)
                bytes[i] = (byte)(next & 0xFF);
            return bytes;
        }

        /// <summary>Same row version: equal bytes after leading zeros (a missing one is zero).</summary>
        public static bool Same(byte[] a, byte[] b)
        {
            var x = (a ?? new byte[0]).SkipWhile(v => v == 0).ToArray();
            var y = (b ?? new byte[0]).SkipWhile(v => v == 0).ToArray();
            return x.SequenceEqual(y);
        }
    }

    internal sealed class ValidationErrors
    {
        private readonly List<IValidationResult> _results = new List<IValidationResult>();
        private readonly object _businessObject;

        /// <summary>Collects the validation errors of the business object.</summary>
        public ValidationErrors(object businessObject)
        {
            _businessObject = businessObject;
        }

        public void Add(ValidationCodes code, string propertyName, string message, params object[] parameters)
            => _results.Add(new HuxleyValidationResult(code, propertyName, message, _businessObject, parameters));

        public void Required(string value, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(value))
                Add(ValidationCodes.ValueRequired, propertyName, propertyName + " is required.");
        }

        public void MaxLength(string value, int maxLength, string propertyName)
        {
            if (value != null && value.Length > maxLength)
                Add(ValidationCodes.ValueTooLong, propertyName, $"{propertyName} is longer than {maxLength} characters.", maxLength);
        }

        public IReadOnlyList<IValidationResult> Results => _results;

        public void ThrowIfAny()
        {
            if (_results.Count > 0)
                throw new HuxleyValidationException(_results);
        }
    }

    /// <summary>Reading and changing the company file's rows.</summary>
    internal static class Rows
    {
        public static JObject ById(CompanyFileStore store, string entity, int? recordId)
            => recordId == null ? null : store.Rows(entity).FirstOrDefault(r => r.GetInt("RecordId") == recordId);

        public static IEnumerable<JObject> Where(CompanyFileStore store, string entity, string field, int id)
            => store.Rows(entity).Where(r => r.GetInt(field) == id);

        public static bool IsReferenced(CompanyFileStore store, string entity, string field, int id)
            => Where(store, entity, field, id).Any();

        /// <summary>A new row with the next RecordId of the entity, added to the company file.</summary>
        public static JObject New(CompanyFileStore store, string entity, bool withChangeCtr = true)
        {
            var row = new JObject { ["RecordId"] = store.NextId(entity) };
            if (withChangeCtr)
                row.Set("ChangeCtr", ChangeCounters.Next());
            return store.Insert(entity, row);
        }

        public static void DeleteWhere(CompanyFileStore store, string entity, string field, int id)
        {
            foreach (var row in Where(store, entity, field, id).ToList())
                store.Delete(entity, row);
        }
    }

    /// <summary>The create, load, save and delete common to the services: T is the API face, TObject the object.</summary>
    internal abstract class BusinessObjectService<T, TObject> : IBusinessObjectService<T>
        where T : class
        where TObject : BusinessObjectBase, T
    {
        protected BusinessObjectService(CompanyFile companyFile)
        {
            CompanyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        protected CompanyFile CompanyFile { get; }

        protected CompanyFileStore Store => CompanyFile.Store;

        /// <summary>The entity of the aggregate's main row.</summary>
        protected abstract string EntityName { get; }

        /// <summary>A description of the object for messages.</summary>
        protected abstract string ObjectName { get; }

        /// <summary>The main rows that hold objects of this service.</summary>
        protected virtual IEnumerable<JObject> ObjectRows => Store.Rows(EntityName);

        public abstract T GetNewItem();

        public T GetItemById(int id)
        {
            lock (Store.SyncRoot)
            {
                var row = FindRow(id);
                return row == null ? null : Load(row);
            }
        }

        public IEnumerable<T> GetAllItems()
        {
            lock (Store.SyncRoot)
                return ObjectRows.Select(Load).ToList<T>();
        }

        public T InsertItem(T item, bool warningsAsErrors = false)
        {
            var obj = Own(item);
            lock (Store.SyncRoot)
            {
                var errors = new ValidationErrors(obj);
                Validate(obj, null, errors);
                errors.ThrowIfAny();

                var uid = obj.UID.GetValueOrDefault();
                if (uid == Guid.Empty || Store.Rows(EntityName).Any(r => r.GetGuid("Uid") == uid))
                    uid = Guid.NewGuid();
                var row = NewRow(obj);
                row.Set("Uid", uid);
                row.Set("LastModified", DateTime.Now);
                Write(obj, row, true);
                Store.Save();
                return Load(row);
            }
        }

        public void UpdateItem(T item, bool warningsAsErrors = false)
        {
            var obj = Own(item);
            lock (Store.SyncRoot)
            {
                var row = FindRow(obj.Id)
                    ?? throw new HuxleyDataChangedConflictException($"The {ObjectName} {obj.Id} was deleted since it was read.");
                if (!ChangeCounters.Same(row.GetBytes("ChangeCtr"), obj.ChangeCtr))
                    throw new HuxleyDataChangedConflictException($"The {ObjectName} {obj.Id} was changed since it was read.");

                var errors = new ValidationErrors(obj);
                Validate(obj, row, errors);
                errors.ThrowIfAny();

                row.Set("ChangeCtr", ChangeCounters.Next());
                row.Set("LastModified", DateTime.Now);
                Write(obj, row, false);
                Store.Save();
                obj.ChangeCtr = row.GetBytes("ChangeCtr");
            }
        }

        public void DeleteItem(int id, bool warningsAsErrors = false)
        {
            lock (Store.SyncRoot)
            {
                var row = FindRow(id)
                    ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no {ObjectName} {id}.");

                var errors = new ValidationErrors(Load(row));
                ValidateDelete(row, errors);
                errors.ThrowIfAny();

                DeleteRows(row);
                Store.Delete(EntityName, row);
                Store.Save();
            }
        }

        protected JObject FindRow(int id) => ObjectRows.FirstOrDefault(r => r.GetInt("RecordId") == id);

        /// <summary>Sets the object's record id, UID and change counter (zero when the row has none) from its main row.</summary>
        protected static TObject Identify(TObject obj, JObject row)
        {
            obj.Id = row.GetInt("RecordId") ?? 0;
            obj.UID = row.GetGuid("Uid");
            obj.ChangeCtr = row.GetBytes("ChangeCtr") ?? new byte[8];
            return obj;
        }

        /// <summary>The main row a new object is saved to: a new row with the next RecordId and a change counter.</summary>
        protected virtual JObject NewRow(TObject obj) => Rows.New(Store, EntityName);

        protected abstract TObject Load(JObject row);

        /// <summary>Checks the object before a save; existingRow is null for a new object.</summary>
        protected abstract void Validate(TObject obj, JObject existingRow, ValidationErrors errors);

        /// <summary>Writes the object onto its main row (RecordId, Uid and ChangeCtr are set) and the rows that belong to it.</summary>
        protected abstract void Write(TObject obj, JObject row, bool isNew);

        protected virtual void ValidateDelete(JObject row, ValidationErrors errors)
        {
        }

        /// <summary>Deletes the rows that belong to the main row.</summary>
        protected virtual void DeleteRows(JObject row)
        {
        }

        private TObject Own(T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            return item as TObject ?? throw new ArgumentException($"The {ObjectName} was not made by this service.", nameof(item));
        }
    }
}
