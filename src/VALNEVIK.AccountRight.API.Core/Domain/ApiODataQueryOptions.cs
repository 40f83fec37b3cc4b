using System.Linq;
using System.Web.Http.OData.Query;

namespace VALNEVIK.AccountRight.API.Core.Domain
{
    /// <summary>
    /// The OData query of a request for resources of type <typeparamref name="T"/>, with what a repository reports back
    /// when it pages the results itself: then the API service takes the results as they are and reports the count given.
    /// </summary>
    public class ApiODataQueryOptions<T> : ODataQueryOptions
    {
        public ApiODataQueryOptions(string query)
            : base(query, typeof(T))
        {
        }

        public bool PagingAppliedDirectly { get; set; }

        public int? PrePagedInlineCount { get; set; }

        /// <summary>
        /// Whether the $top and $skip given (each a non-negative number, as parsing ensures) can page a query: their sum must fit
        /// a row number.
        /// </summary>
        public bool ValidateTopAndSkipOptions
        {
            get
            {
                long top = Top?.Value ?? 0;
                long skip = Skip?.Value ?? 0;
                return top >= 0 && skip >= 0 && top + skip <= int.MaxValue;
            }
        }

        /// <summary>
        /// Applies the query to a repository's result; a result that the repository has already paged is only
        /// filtered and ordered.
        /// </summary>
        public override IQueryable ApplyTo(IQueryable query)
        {
            if (!PagingAppliedDirectly)
            {
                return base.ApplyTo(query);
            }

            query = Filter?.ApplyTo(query) ?? query;
            return OrderBy?.ApplyTo(query) ?? query;
        }
    }
}
