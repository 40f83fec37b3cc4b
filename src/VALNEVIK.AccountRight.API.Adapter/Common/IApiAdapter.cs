using System.Collections.Generic;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// Adds typed DynamicQuery fetching to the LLBLGen data access, transaction and disposal
    /// contracts.
    /// </summary>
    public interface IApiAdapter : IDataAccessAdapter, IDataAccessCore, System.IDisposable, ITransactionController
    {
        /// <summary>
        /// Executes the specified DynamicQuery instance.
        /// </summary>
        /// <typeparam name="TElement">Type of the TElement.</typeparam>
        /// <param name="query">DynamicQuery instance to execute</param>
        /// <returns>List of TElement elements of all matching rows found in the database.</returns>
        List<TElement> FetchQuery<TElement>(DynamicQuery<TElement> query);
    }
}
