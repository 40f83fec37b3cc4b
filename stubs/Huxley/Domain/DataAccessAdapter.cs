// Stand-in for Huxley's generated LLBLGen DataAccessAdapter and its repository query helpers (FetchQueryEntity).
// The connection string is the company file's path: queries read its rows through CompanyFileStore; SaveEntity/DeleteEntity write them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using VALNEVIK.Huxley.Data;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories
{
    public class DataAccessAdapter : DataAccessAdapterBase
    {
        public DataAccessAdapter(string connectionString) : this(connectionString, false)
        {
        }

        public DataAccessAdapter(string connectionString, bool preventThrowOnFailedDispose) : base(connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new ArgumentException("The connection string (the company file's path) is empty", nameof(connectionString));
        }

        /// <summary>Kept for the callers that set it; the company file is queried in memory.</summary>
        public SqlServerCompatibilityLevel CompatibilityLevel { get; set; }

        private CompanyFileStore Store => CompanyFileStore.Open(ConnectionString);

        protected internal override IList<JObject> ReadRows(string entityName)
        {
            var store = Store;
            lock (store.SyncRoot)
                return store.Rows(entityName).Select(r => (JObject)r.DeepClone()).ToList();
        }

        /// <summary>
        /// Inserts a new entity (giving it the next RecordId when it has none) or updates the row with its RecordId;
        /// false when the row to update is gone.
        /// </summary>
        public bool SaveEntity(IEntity2 entity)
        {
            var e = (EntityBase2)entity;
            var info = EntityInfo.Of(e.GetType());
            var store = Store;
            lock (store.SyncRoot)
            {
                var row = e.IsNew ? null : FindRow(store, info, e);
                if (row == null && !e.IsNew)
                    return false;
                if (row == null)
                {
                    if (!(e.GetCurrentFieldValue(info.PrimaryKey) is int id) || id == 0)
                        e.SetNewFieldValue(info.PrimaryKey, store.NextId(info.Name, info.PrimaryKey));
                    row = store.Insert(info.Name, new JObject());
                }
                foreach (var value in e.Values)
                    row[value.Key] = value.Value == null ? JValue.CreateNull() : JToken.FromObject(value.Value);
                store.Save();
                e.IsNew = false;
                return true;
            }
        }

        /// <summary>Deletes the row with the entity's RecordId; false when there is none.</summary>
        public bool DeleteEntity(IEntity2 entity)
        {
            var e = (EntityBase2)entity;
            var info = EntityInfo.Of(e.GetType());
            var store = Store;
            lock (store.SyncRoot)
            {
                var row = FindRow(store, info, e);
                if (row == null || !store.Delete(info.Name, row))
                    return false;
                store.Save();
                return true;
            }
        }

        private static JObject FindRow(CompanyFileStore store, EntityInfo info, EntityBase2 entity)
        {
            var key = ValueComparer.Key(entity.GetCurrentFieldValue(info.PrimaryKey));
            return key == null ? null : store.Rows(info.Name).FirstOrDefault(r => Equals(ValueComparer.Key(r[info.PrimaryKey]), key));
        }
    }
}

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities
{
    public static class DataAccessAdapterExtensions
    {
        /// <summary>The entities of the entity query, with their prefetch paths filled.</summary>
        public static EntityCollection<TEntity> FetchQueryEntity<TEntity>(this IDataAccessAdapter adapter, EntityQuery<TEntity> query) where TEntity : EntityBase2
            => adapter.FetchQuery(query);
    }
}
