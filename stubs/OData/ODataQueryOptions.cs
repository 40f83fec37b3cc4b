// Stand-in for ASP.NET Web API OData v3's ODataQueryOptions: the OData query of a request, handed through the repositories' reads.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.OData;

namespace System.Web.Http.OData.Query
{
    public class ODataQueryOptions
    {
        // Reads the query string of a request ("$filter=Name eq 'Sales'&$top=2", with or without '?', URL-encoded or not)
        // for resources of the given CLR type; an option that cannot be read raises an ODataException.
        public ODataQueryOptions(string query, Type elementClrType)
        {
            // Unlike Web API OData v3, whose constructor takes an ODataQueryContext and the
            // HttpRequestMessage, this stub takes the query string and the element CLR type
            // directly.
            ElementClrType = elementClrType ?? throw new ArgumentNullException(nameof(elementClrType));
            RawValues = new ODataRawQueryOptions();

            var seen = new HashSet<string>();
            foreach (var pair in SplitQuery(query))
            {
                if (!pair.Key.StartsWith("$", StringComparison.Ordinal))
                {
                    continue; // not an OData option: the API's own parameters
                }

                if (!seen.Add(pair.Key))
                {
                    throw new ODataException($"Query option '{pair.Key}' was specified more than once, but it must be specified at most once.");
                }

                switch (pair.Key)
                {
                    case "$filter":
                        RawValues.Filter = pair.Value;
                        break;
                    case "$orderby":
                        RawValues.OrderBy = pair.Value;
                        break;
                    case "$top":
                        RawValues.Top = pair.Value;
                        break;
                    case "$skip":
                        RawValues.Skip = pair.Value;
                        break;
                    // Unlike Web API OData v3, which also parses $expand and $inlinecount into
                    // query options and applies $inlinecount in ApplyTo, this stub only keeps them
                    // as raw text: no property exposes them parsed, and ApplyTo ignores them.
                    case "$expand":
                        RawValues.Expand = pair.Value;
                        break;
                    case "$inlinecount":
                        if (pair.Value != "allpages" && pair.Value != "none")
                        {
                            throw new ODataException($"'{pair.Value}' is not a valid value for $inlinecount; use 'allpages' or 'none'.");
                        }
                        RawValues.InlineCount = pair.Value;
                        break;
                    default:
                        throw new ODataException($"The query option '{pair.Key}' is not supported.");
                }
            }

            if (RawValues.Filter != null || RawValues.OrderBy != null)
            {
                var parsed = ODataQueryParser.Parse(ElementClrType, RawValues.Filter, RawValues.OrderBy);
                if (parsed.Filter != null)
                {
                    Filter = new FilterQueryOption(RawValues.Filter, parsed.Filter, ElementClrType);
                }

                if (parsed.OrderBy != null)
                {
                    OrderBy = new OrderByQueryOption(RawValues.OrderBy, parsed.OrderBy, ElementClrType);
                }
            }

            if (RawValues.Top != null)
            {
                Top = new TopQueryOption(RawValues.Top);
            }

            if (RawValues.Skip != null)
            {
                Skip = new SkipQueryOption(RawValues.Skip);
            }
        }

        internal Type ElementClrType { get; }

        public ODataRawQueryOptions RawValues { get; }

        public FilterQueryOption Filter { get; }

        public OrderByQueryOption OrderBy { get; }

        public TopQueryOption Top { get; }

        public SkipQueryOption Skip { get; }

        // Applies $filter, $orderby, $skip and $top, in that order, to a query of the resources.
        public virtual IQueryable ApplyTo(IQueryable query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            QueryBinder.CheckElementType(query, ElementClrType);
            var result = query;
            if (Filter != null)
            {
                result = Filter.ApplyTo(result);
            }

            if (OrderBy != null)
            {
                result = OrderBy.ApplyTo(result);
            }

            if (Skip != null)
            {
                result = Skip.ApplyTo(result);
            }

            if (Top != null)
            {
                result = Top.ApplyTo(result);
            }

            return result;
        }

        private static IEnumerable<KeyValuePair<string, string>> SplitQuery(string query)
        {
            query = (query ?? string.Empty).Trim();
            if (query.StartsWith("?", StringComparison.Ordinal))
            {
                query = query.Substring(1);
            }

            foreach (var part in query.Split('&').Where(p => p.Length > 0))
            {
                var equals = part.IndexOf('=');
                var name = Decode(equals < 0 ? part : part.Substring(0, equals)).Trim();
                var value = equals < 0 ? string.Empty : Decode(part.Substring(equals + 1));
                yield return new KeyValuePair<string, string>(name, value);
            }
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }

    public class ODataRawQueryOptions
    {
        public string Filter { get; internal set; }

        public string OrderBy { get; internal set; }

        public string Top { get; internal set; }

        public string Skip { get; internal set; }

        public string Expand { get; internal set; }

        public string InlineCount { get; internal set; }
    }
}
