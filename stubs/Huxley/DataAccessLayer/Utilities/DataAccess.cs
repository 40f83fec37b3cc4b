// Stand-in for Huxley's data access utilities: where a local company file is (a JSON file named as the data source),
// the connection to it, and its connection string (the file's full path, which LLBLGen's DataAccessAdapter opens).
// Database names without the serial number (NameFilter).
using System;
using System.IO;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.DataAccessLayer.Utilities
{
    public sealed class DatabaseInformation
    {
        public DatabaseInformation(string dataSource, string database)
        {
            DataSource = dataSource;
            Database = database;
        }

        /// <summary>The folder of the company file.</summary>
        public string DataSource { get; }

        /// <summary>The file name of the company file.</summary>
        public string Database { get; }

        public IConnection CreateConnection() => new LocalFileConnection(DataSource, Database);
    }

    public static class DatabaseInformationHelper
    {
        /// <summary>The folder and file name of the company file at the path.</summary>
        public static DatabaseInformation GetDatabaseInformation(string dataSource, bool sqlExpressAllowed)
        {
            if (string.IsNullOrWhiteSpace(dataSource))
                throw new ArgumentException("No company file named", nameof(dataSource));

            var fullPath = Path.GetFullPath(dataSource);
            return new DatabaseInformation(Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath));
        }
    }

    /// <summary>The connection to a local company file (a JSON file).</summary>
    public sealed class LocalFileConnection : IConnection, ISAPIConnection
    {
        public LocalFileConnection(string dataSource, string database)
        {
            DataSource = dataSource;
            Database = database;
        }

        public string DataSource { get; }

        public string Database { get; }

        public string FilePath => Path.Combine(DataSource, Database);

        public CompanyFileConnection GetNewConnection() => new CompanyFileConnection(CompanyFileStore.Open(FilePath));
    }

    /// <summary>An open connection to a company file's rows.</summary>
    public sealed class CompanyFileConnection : IDisposable
    {
        public CompanyFileConnection(CompanyFileStore store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public CompanyFileStore Store { get; private set; }

        public void Dispose()
        {
            Store = null;
        }
    }

    /// <summary>A SQL Server Compact company file connection; the stand-in opens JSON files only.</summary>
    public sealed class SqlCeConnection : IConnection
    {
        private SqlCeConnection()
        {
        }

        public string DataSource => throw new NotSupportedException("SQL Server Compact company files are not supported here.");

        public string Database => throw new NotSupportedException("SQL Server Compact company files are not supported here.");

        public void RemoveCachedConnection()
        {
            throw new NotSupportedException("SQL Server Compact company files are not supported here.");
        }
    }

    public interface IDbFileWrapper
    {
        string GetConnectionString();
    }

    public static class DbFileWrapperFactory
    {
        public static IDbFileWrapper CreateDbFileWrapper(bool sqlExpressAllowed, string fullDatabaseName) => new JsonDbFileWrapper(fullDatabaseName);

        private sealed class JsonDbFileWrapper : IDbFileWrapper
        {
            private readonly string _fullDatabaseName;

            public JsonDbFileWrapper(string fullDatabaseName)
            {
                _fullDatabaseName = fullDatabaseName;
            }

            /// <summary>The connection string of a JSON company file is its full path.</summary>
            public string GetConnectionString() => Path.GetFullPath(_fullDatabaseName);
        }
    }
}

namespace VALNEVIK.Huxley.DataAccessLayer.Utilities
{
    /// <summary>Database names without the licence serial number a database name may end with ("name_123456789").</summary>
    public static class NameFilter
    {
        public static string StripSerialNumber(string databaseName)
            => System.Text.RegularExpressions.Regex.Replace(databaseName, @"_\d{6,}$", string.Empty);
    }
}
