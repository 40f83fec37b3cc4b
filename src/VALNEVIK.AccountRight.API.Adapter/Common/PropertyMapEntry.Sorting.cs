using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class PropertyMapEntry
    {
        /// <summary>
        /// A property mapped to the field that an OData query can filter on (filterable, as every mapped property) and
        /// sort by when sortable.
        /// </summary>
        public PropertyMapEntry(IEntityField2 item1, bool sortable, bool filterable, bool allowNulls = false)
            : this(item1, null, null, allowNulls, sortable)
        {
        }
    }
}
