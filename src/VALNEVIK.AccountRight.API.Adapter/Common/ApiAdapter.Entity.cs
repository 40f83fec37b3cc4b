using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class ApiAdapter
    {
        /// <summary>The entities of the entity query, with their prefetch paths filled.</summary>
        public EntityCollection<TEntity> FetchQueryEntity<TEntity>(EntityQuery<TEntity> query) where TEntity : EntityBase2
        {
            // Delegates to the library's FetchQuery through the IDataAccessAdapter interface.
            return AdapterExtensionMethods.FetchQuery((IDataAccessAdapter)this, query);
        }
    }
}
