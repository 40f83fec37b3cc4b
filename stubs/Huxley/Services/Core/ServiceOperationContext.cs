// Stand-in for Huxley's service operation context: names the operation that the service calls in its scope belong to
// (Huxley caches lookups per operation; the stand-in keeps no cache, only the name of the innermost operation).
using System;

namespace VALNEVIK.Huxley.Services.Core.OperationsCache
{
    public sealed class ServiceOperationContext : IDisposable
    {
        [ThreadStatic]
        private static ServiceOperationContext _current;

        private readonly ServiceOperationContext _outer;
        private bool _disposed;

        public ServiceOperationContext(string operationName)
        {
            OperationName = operationName;
            _outer = _current;
            _current = this;
        }

        /// <summary>The innermost operation of this thread; null outside any.</summary>
        public static ServiceOperationContext Current => _current;

        public string OperationName { get; }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_current == this)
                _current = _outer;
        }
    }
}
