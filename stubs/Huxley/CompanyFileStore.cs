// Stand-in for the AccountRight company file database: one JSON file, an object whose keys are LLBLGen
// entity names and whose values are arrays of rows (objects of field values). Huxley's services and
// LLBLGen's DataAccessAdapter both read and write rows through this class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALNEVIK.Huxley.Data
{
    public sealed class CompanyFileStore
    {
        private static readonly Dictionary<string, CompanyFileStore> Opened = new Dictionary<string, CompanyFileStore>(StringComparer.OrdinalIgnoreCase);

        private readonly JObject _root;

        private CompanyFileStore(string path, JObject root)
        {
            FilePath = path;
            _root = root;
        }

        public string FilePath { get; }

        public object SyncRoot => _root;

        /// <summary>Opens the company file at the path, once per process; a later open sees the same rows.</summary>
        public static CompanyFileStore Open(string path)
        {
            var fullPath = Path.GetFullPath(path);
            lock (Opened)
            {
                if (!Opened.TryGetValue(fullPath, out var store))
                {
                    if (!File.Exists(fullPath))
                        throw new FileNotFoundException("Company file not found", fullPath);
                    store = new CompanyFileStore(fullPath, JObject.Parse(File.ReadAllText(fullPath)));
                    Opened[fullPath] = store;
                }
                return store;
            }
        }

        /// <summary>The rows of an entity, in file order; an entity the file lacks has none.</summary>
        public IList<JObject> Rows(string entityName)
        {
            return _root[entityName] is JArray table ? table.Cast<JObject>().ToList() : new List<JObject>();
        }

        public JObject Insert(string entityName, JObject row)
        {
            Table(entityName).Add(row);
            return row;
        }

        public bool Delete(string entityName, JObject row)
        {
            return _root[entityName] is JArray table && table.Remove(row);
        }

        /// <summary>The next free value of an integer key field of an entity (1 for an empty entity).</summary>
        public int NextId(string entityName, string keyField = "RecordId")
        {
            return Rows(entityName)
                .Select(r => r[keyField])
                .Where(v => v != null && v.Type == JTokenType.Integer)
                .Select(v => v.Value<int>())
                .DefaultIfEmpty(0)
                .Max() + 1;
        }

        /// <summary>A copy of all the rows, to put back with Restore.</summary>
        public JObject Snapshot() => (JObject)_root.DeepClone();

        /// <summary>Puts back the rows of a snapshot and writes them to the file.</summary>
        public void Restore(JObject snapshot)
        {
            _root.RemoveAll();
            foreach (var table in snapshot.Properties())
                _root[table.Name] = table.Value.DeepClone();
            Save();
        }

        /// <summary>Writes the rows back to the file.</summary>
        public void Save()
        {
            File.WriteAllText(FilePath, _root.ToString(Formatting.Indented));
        }

        private JArray Table(string entityName)
        {
            if (!(_root[entityName] is JArray table))
            {
                table = new JArray();
                _root[entityName] = table;
            }
            return table;
        }
    }
}
