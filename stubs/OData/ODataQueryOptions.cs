// Stand-in for ASP.NET Web API OData v3's ODataQueryOptions: the OData query of a request, handed through the repositories' reads.
namespace System.Web.Http.OData.Query
{
    public class ODataQueryOptions
    {
    }
}
