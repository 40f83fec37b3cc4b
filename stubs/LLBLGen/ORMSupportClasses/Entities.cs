// Stand-in for the LLBLGen Pro runtime's entity base class and entity collections.
// An entity holds its field values by field name; the generated classes (stubs/Huxley/Domain) are typed accessors over them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>
    /// All three interfaces are empty in this stub, whereas in the runtime they declare the members
    /// of entities and entity collections.
    /// </summary>
    public interface IEntityCore
    {
    }

    public interface IEntity2 : IEntityCore
    {
    }

    public interface IEntityCollection2
    {
    }

    public abstract class EntityBase2 : IEntity2
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _related = new Dictionary<string, object>();

        /// <summary>The entity's primary key field.</summary>
        public List<IEntityField2> PrimaryKeyFields => new List<IEntityField2> { new EntityField2(EntityInfo.Of(GetType()).PrimaryKey, GetType()) };

        /// <summary>True until the entity is read from or saved to the company file.</summary>
        public bool IsNew { get; set; } = true;

        public object GetCurrentFieldValue(string fieldName)
        {
            return _values.TryGetValue(fieldName, out var value) ? value : null;
        }

        public void SetNewFieldValue(string fieldName, object value)
        {
            if (!EntityInfo.Of(GetType()).Fields.TryGetValue(fieldName, out var type))
                throw new ArgumentException($"{GetType().Name} has no field {fieldName}", nameof(fieldName));
            _values[fieldName] = ValueConverter.Convert(value, type);
        }

        protected T GetValue<T>([CallerMemberName] string fieldName = null)
        {
            return _values.TryGetValue(fieldName, out var value) && value != null ? (T)value : default(T);
        }

        protected void SetValue(object value, [CallerMemberName] string fieldName = null)
        {
            _values[fieldName] = value;
        }

        protected T GetRelated<T>([CallerMemberName] string navigator = null) where T : EntityBase2
        {
            return _related.TryGetValue(navigator, out var value) ? (T)value : null;
        }

        protected void SetRelated(EntityBase2 value, [CallerMemberName] string navigator = null)
        {
            _related[navigator] = value;
        }

        protected EntityCollection<T> GetCollection<T>([CallerMemberName] string navigator = null) where T : EntityBase2
        {
            if (!_related.TryGetValue(navigator, out var value))
                _related[navigator] = value = new EntityCollection<T>();
            return (EntityCollection<T>)value;
        }

        /// <summary>The field values that are set, by field name.</summary>
        internal IReadOnlyDictionary<string, object> Values => _values;

        internal void RemoveValue(string fieldName) => _values.Remove(fieldName);

        internal void AddRelated(string navigator, EntityBase2 related, bool isCollection)
        {
            if (!isCollection)
            {
                _related[navigator] = related;
                return;
            }
            var collection = GetType().GetProperty(navigator)?.GetValue(this) as System.Collections.IList
                ?? throw new InvalidOperationException($"{GetType().Name}.{navigator} is not a collection navigator");
            collection.Add(related);
        }
    }

    /// <summary>
    /// This collection is a plain List&lt;TEntity&gt; here, without the change and removal tracking
    /// of the runtime's entity collections.
    /// </summary>
    public class EntityCollection<TEntity> : List<TEntity>, IEntityCollection2 where TEntity : EntityBase2
    {
        public EntityCollection()
        {
        }

        public EntityCollection(IEnumerable<TEntity> entities) : base(entities)
        {
        }
    }

    public class EntityCollection : EntityCollection<EntityBase2>
    {
    }

    /// <summary>What the runtime knows of an entity class: its name in the company file and its fields with their types.</summary>
    internal sealed class EntityInfo
    {
        private static readonly Dictionary<Type, EntityInfo> Cache = new Dictionary<Type, EntityInfo>();

        private EntityInfo(Type type)
        {
            Type = type;
            Name = type.Name.EndsWith("Entity") ? type.Name.Substring(0, type.Name.Length - "Entity".Length) : type.Name;
            Fields = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.CanRead && p.CanWrite && !typeof(EntityBase2).IsAssignableFrom(p.PropertyType))
                .ToDictionary(p => p.Name, p => p.PropertyType);
        }

        public Type Type { get; }
        public string Name { get; }
        public IReadOnlyDictionary<string, Type> Fields { get; }
        /// <summary>
        /// Every entity type's primary key is a field named RecordId in this stub, whereas the
        /// runtime takes whichever fields each entity maps as its key.
        /// </summary>
        public string PrimaryKey => "RecordId";

        public static EntityInfo Of(Type type)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(type, out var info))
                    Cache[type] = info = new EntityInfo(type);
                return info;
            }
        }

        /// <summary>A new entity holding the row's values, converted to the types of the entity's fields.</summary>
        public EntityBase2 Materialize(JObject row)
        {
            var entity = (EntityBase2)Activator.CreateInstance(Type);
            foreach (var field in Fields)
            {
                var token = row[field.Key];
                if (token == null || token.Type == JTokenType.Null)
                    continue;
                try
                {
                    entity.SetNewFieldValue(field.Key, token is JValue value ? value.Value : token);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                {
                    throw new InvalidOperationException(
                        $"Company file row {Name} {row[PrimaryKey]}: {field.Key} value '{token}' is not a {field.Value.Name}", ex);
                }
            }
            entity.IsNew = false;
            return entity;
        }
    }
}
