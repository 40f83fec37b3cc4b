// Stand-in for ODataLib v3's ODataException (Microsoft.Data.OData): the error of a query that cannot be read or run.
using System;

namespace Microsoft.Data.OData
{
    public class ODataException : InvalidOperationException
    {
        public ODataException()
        {
        }

        public ODataException(string message)
            : base(message)
        {
        }

        public ODataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
