// Stand-in for Huxley's transaction scope over a company file connection. The company file's rows are written to the
// file as each service saves, so a scope cannot undo them: a scope left without Complete after rows changed raises
// an error saying so rather than pretending to roll back.
using System;
using System.IO;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Utilities
{
    public sealed class HuxleyTransactionScope : IDisposable
    {
        private readonly CompanyFileStore _store;
        private readonly string _before;
        private bool _completed;
        private bool _disposed;

        public HuxleyTransactionScope(ISAPIConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            using (var companyFileConnection = connection.GetNewConnection())
                _store = companyFileConnection.Store;
            lock (_store.SyncRoot)
            {
                _store.Save();
                _before = File.ReadAllText(_store.FilePath);
            }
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
            {
                _store.Save();
                if (File.ReadAllText(_store.FilePath) != _before)
                    throw new NotSupportedException("The company file's rows changed in a transaction scope that did not complete; the stand-in cannot undo them.");
            }
        }
    }
}
