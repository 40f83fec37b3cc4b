// Part of the Web API OData v3 stand-in: the EDM model of a resource's CLR type, for Microsoft.OData.Core 7 to parse queries against.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.OData.Edm;

namespace System.Web.Http.OData.Query
{
    // The resource type is an entity type; classes it reaches through properties are complex types; enums are strings
    // (as Web API OData v3 reads them); DateTime is Edm.DateTimeOffset; properties of other types are left out.
    internal sealed class ClrEdmModel
    {
        private static readonly ConcurrentDictionary<Type, Lazy<ClrEdmModel>> Models = new ConcurrentDictionary<Type, Lazy<ClrEdmModel>>();

        private readonly Dictionary<Type, EdmComplexType> _complexTypes = new Dictionary<Type, EdmComplexType>();
        private readonly Dictionary<IEdmProperty, PropertyInfo> _clrProperties = new Dictionary<IEdmProperty, PropertyInfo>();
        private readonly HashSet<string> _typeNames = new HashSet<string>();

        private ClrEdmModel(Type clrType)
        {
            Model = new EdmModel();
            var rootType = new EdmEntityType(NamespaceOf(clrType), UniqueName(clrType));
            Model.AddElement(rootType);
            AddProperties(rootType, clrType);
            RootType = rootType;
        }

        public EdmModel Model { get; }

        public IEdmEntityType RootType { get; }

        public static ClrEdmModel For(Type clrType)
        {
            return Models.GetOrAdd(clrType, t => new Lazy<ClrEdmModel>(() => new ClrEdmModel(t))).Value;
        }

        public PropertyInfo ClrProperty(IEdmProperty property)
        {
            return _clrProperties.TryGetValue(property, out var clrProperty) ? clrProperty : null;
        }

        private void AddProperties(EdmStructuredType edmType, Type clrType)
        {
            var properties = clrType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First());

            foreach (var property in properties)
            {
                var typeReference = TypeReference(property.PropertyType);
                if (typeReference != null)
                {
                    _clrProperties[edmType.AddStructuralProperty(property.Name, typeReference)] = property;
                }
            }
        }

        private IEdmTypeReference TypeReference(Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            var nullable = !type.IsValueType || underlying != null;
            type = underlying ?? type;
            var core = EdmCoreModel.Instance;

            if (type.IsEnum || type == typeof(string))
            {
                return core.GetString(nullable);
            }

            var primitive = PrimitiveKind(type);
            if (primitive != EdmPrimitiveTypeKind.None)
            {
                return core.GetPrimitive(primitive, nullable);
            }

            var elementType = type.GetInterfaces().Concat(new[] { type })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();
            if (elementType != null)
            {
                var elementReference = TypeReference(elementType);
                return elementReference == null ? null : new EdmCollectionTypeReference(new EdmCollectionType(elementReference));
            }

            if (type.IsClass && type != typeof(object) && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace?.StartsWith("System", StringComparison.Ordinal) != true)
            {
                return new EdmComplexTypeReference(ComplexType(type), true);
            }

            return null;
        }

        private EdmComplexType ComplexType(Type clrType)
        {
            if (!_complexTypes.TryGetValue(clrType, out var complexType))
            {
                complexType = new EdmComplexType(NamespaceOf(clrType), UniqueName(clrType));
                _complexTypes.Add(clrType, complexType);
                Model.AddElement(complexType);
                AddProperties(complexType, clrType);
            }

            return complexType;
        }

        private static EdmPrimitiveTypeKind PrimitiveKind(Type type)
        {
            if (type == typeof(bool)) return EdmPrimitiveTypeKind.Boolean;
            if (type == typeof(byte)) return EdmPrimitiveTypeKind.Byte;
            if (type == typeof(sbyte)) return EdmPrimitiveTypeKind.SByte;
            if (type == typeof(short)) return EdmPrimitiveTypeKind.Int16;
            if (type == typeof(int)) return EdmPrimitiveTypeKind.Int32;
            if (type == typeof(long)) return EdmPrimitiveTypeKind.Int64;
            if (type == typeof(float)) return EdmPrimitiveTypeKind.Single;
            if (type == typeof(double)) return EdmPrimitiveTypeKind.Double;
            if (type == typeof(decimal)) return EdmPrimitiveTypeKind.Decimal;
            if (type == typeof(Guid)) return EdmPrimitiveTypeKind.Guid;
            // Web API OData v3 maps DateTime to Edm.DateTime, which the OData v4 library used here
            // no longer has.
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) return EdmPrimitiveTypeKind.DateTimeOffset;
            // Web API OData v3 maps TimeSpan to Edm.Time; here it is Edm.Duration.
            if (type == typeof(TimeSpan)) return EdmPrimitiveTypeKind.Duration;
            if (type == typeof(byte[])) return EdmPrimitiveTypeKind.Binary;
            return EdmPrimitiveTypeKind.None;
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
            {
                depth++;
            }

            return depth;
        }

        private static string NamespaceOf(Type type)
        {
            return string.IsNullOrEmpty(type.Namespace) ? "Default" : type.Namespace;
        }

        private string UniqueName(Type type)
        {
            var name = new string(type.Name.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            var unique = name;
            for (var i = 2; !_typeNames.Add(NamespaceOf(type) + "." + unique); i++)
            {
                unique = name + "_" + i;
            }

            return unique;
        }
    }
}
