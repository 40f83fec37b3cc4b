// Stand-in for AccountRight's SQL Azure connection (the connection of a cloud company file): none can be made here.
using System;
using VALNEVIK.Huxley.API.Core;

namespace AR.Common.Database
{
    public sealed class SqlAzureConnection : IConnection, IDisposable
    {
        private const string Unavailable = "SQL Azure company files cannot be reached here.";

        /// <summary>A connection to the SQL Azure database of a cloud company file, with its retry count and delay: none
        /// can be made here.</summary>
        public SqlAzureConnection(string connectionString, int retryCount, int retryDelayMilliseconds)
        {
            throw new NotSupportedException(Unavailable);
        }

        public string ConnectionString => throw new NotSupportedException(Unavailable);

        public string DataSource => throw new NotSupportedException(Unavailable);

        public string Database => throw new NotSupportedException(Unavailable);

        public void Dispose()
        {
        }
    }
}
