/*
 * Maps OData property paths to PropertyMapEntry values, with one instance per T held statically by
 * ODataQueryHelper. The indexer throws KeyNotFoundException for unknown names and overwrites on
 * set, while TryGetEntry returns false and null, which ODataQueryHelper uses to fall back to
 * client-side sorting.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class PropertyMapCache<T> : IPropertyMapCache
    {
        private readonly IDictionary<string, PropertyMapEntry> _propertyMappings = new Dictionary<string, PropertyMapEntry>();

        public PropertyMapEntry this[string propertyName]
        {
            get
            {
                return _propertyMappings[propertyName];
            }

            set
            {
                _propertyMappings[propertyName] = value;
            }
        }

        public bool TryGetEntry(string propertyName, out PropertyMapEntry value)
        {
            if (_propertyMappings.TryGetValue(propertyName, out PropertyMapEntry propertyMapEntry))
            {
                value = propertyMapEntry;
                return true;
            }

            value = null;
            return false;
        }
    }
}
