// Stand-in for Huxley's transaction scope over a company file connection: it keeps the company file's rows as they
// were when it began, and a scope left without Complete puts them back (rolls back).
using System;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Utilities
{
    public sealed class HuxleyTransactionScope : IDisposable
    {
        private readonly CompanyFileStore _store;
        private readonly JObject _before;
        private bool _completed;
        private bool _disposed;

        public HuxleyTransactionScope(ISAPIConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            using (var companyFileConnection = connection.GetNewConnection())
                _store = companyFileConnection.Store;
            lock (_store.SyncRoot)
                _before = _store.Snapshot();
        }

        /// <summary>Marks the work of the scope as done.</summary>
        public void Complete() => _completed = true;

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_completed)
                return;
            lock (_store.SyncRoot)
                _store.Restore(_before);
        }
    }
}
