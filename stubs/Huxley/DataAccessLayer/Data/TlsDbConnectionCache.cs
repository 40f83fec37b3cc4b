// Stand-in for Huxley's per-thread cache of the company file connection in use: the connection of the company file last
// opened on the thread.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.DataAccessLayer.Data
{
    public static class TlsDbConnectionCache
    {
        [ThreadStatic]
        private static IConnection _connection;

        public static IConnection GetConnection() => _connection;

        public static void SetConnection(IConnection connection) => _connection = connection;
    }
}
