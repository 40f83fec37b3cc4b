using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using System;
    using System.Linq;
    using System.Web.Http.OData.Query;

    /// <summary>
    /// IQueryHelperEx interface provides access to a set of Queryable helper methods.
    /// </summary>
    public interface IQueryHelperEx<T> : IRepositoryQueryHelper
    {
        /// <summary>
        /// Gets an IQueryable collecion of T objects, from the underlaying data source. 
        /// </summary>
        /// <param name="apiCompanyFile">ApiCompanyFile instance where the client wishes to perform the actions.</param>
        /// <param name="options">(Optional)ODataQueryOption instance to acccess the querystring inputs fed by the client, calling ODataController.Get.</param>
        /// <returns>IQueryable object with the collection of T objects found in the underlying data source.</returns>
        IQueryable<T> GetEntities(ApiCompanyFile apiCompanyFile, ODataQueryOptions options = null);

        /// <summary>
        /// Single-entity counterpart of GetEntities, looked up by Guid. The options argument is
        /// optional, as it is in GetEntities.
        /// </summary>
        T GetEntity(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options = null);

        /// <summary>
        /// Settable, so the request context can be attached after the helper is created rather than
        /// passed to each call.
        /// </summary>
        IApiRequestContext ApiRequestContext { get; set; }
    }
}
