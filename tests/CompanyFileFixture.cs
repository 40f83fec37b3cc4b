using System;
using System.IO;
using Autofac;
using Newtonsoft.Json.Linq;
using NLog;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Tests
{
    /// <summary>
    /// A company file made for one test from the sample company file, opened and logged in to through the container
    /// that an adapter module builds, as the API service does.
    /// </summary>
    internal sealed class CompanyFileFixture : IDisposable
    {
        private readonly IContainer _container;

        public CompanyFileFixture(Action<JObject> edit = null, int version = 1)
        {
            // Each fixture writes its own copy of the sample under a new name, so edits and saves
            // never reach the sample or another test's file.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCompanyFile.json")));
            // The edit runs before the copy is written, so the adapter only ever opens the edited
            // data.
            edit?.Invoke(data);
            FilePath = Path.Combine(Path.GetTempPath(), $"companyfile-{Guid.NewGuid():N}.json");
            File.WriteAllText(FilePath, data.ToString());

            var builder = new ContainerBuilder();
            // Any version other than 2 builds the Version1 adapter module.
            builder.RegisterModule(version == 2 ? (Module)new Adapter.Version2.HuxleyAdapterModule() : new Adapter.Version1.HuxleyAdapterModule());
            // Repositories resolve a request log writer, and this one drops every message.
            builder.RegisterType<NullLogWriter>().As<IApiRequestLogWriter>();
            _container = builder.Build();
            CompanyFile = Open("Administrator", "");
        }

        public string FilePath { get; }

        /// <summary>Takes out the sample's posted journal transactions, for a test that reads back only those it posts.</summary>
        public static void WithoutJournals(JObject data)
        {
            data.Remove("JournalTransaction");
            data.Remove("JournalLine");
        }

        public IApiCompanyFile CompanyFile { get; }

        /// <summary>
        /// Each call opens a new instance on the same file. Only CompanyFile is disposed by the
        /// fixture, so callers must dispose what this returns.
        /// </summary>
        public IApiCompanyFile Open(string user, string password) => _container.Resolve<ICompanyFileInstantiator>()
            .CreateCompanyFileInstance(new CompanyFileConnectionContext { DatabaseName = FilePath, Username = user, Password = password });

        public T Resolve<T>() => _container.Resolve<T>();

        public IRepository<IApiCompanyFile, T, string> Repository<T>() => _container.Resolve<IRepository<IApiCompanyFile, T, string>>();

        public IRepository4<IApiCompanyFile, T, string> Repository4<T>() => WithRequestContext(_container.Resolve<IRepository4<IApiCompanyFile, T, string>>());

        public IRepository3<IApiCompanyFile, T, string> Repository3<T>() => WithRequestContext(_container.Resolve<IRepository3<IApiCompanyFile, T, string>>());

        public IReadableRepository<IApiCompanyFile, T, string> Readable<T>() => WithRequestContext(_container.Resolve<IReadableRepository<IApiCompanyFile, T, string>>());

        /// <summary>Hands the repository a request made with the given scopes, as the API service does.</summary>
        public T WithRequestContext<T>(T repository, params string[] scopes) => WithRequestContext(repository, null, scopes);

        /// <summary>Hands the repository a request made to the URI (the API service's route of the resource).</summary>
        public T WithRequestContext<T>(T repository, Uri requestUri, params string[] scopes)
        {
            (repository as IApiRequestContextSupport)?.SetApiRequestContext(new RequestContext { ScopesList = scopes.Length == 0 ? new[] { "CompanyFile" } : scopes, OriginalRequestUri = requestUri });
            // A repository without request context support is returned untouched. With no scopes
            // given, the request carries the CompanyFile scope.
            return repository;
        }

        /// <summary>Hands the repository a request of the URI (its query string holds the request's parameters).</summary>
        public T WithRequestUri<T>(T repository, string uri)
        {
            (repository as IApiRequestContextSupport)?.SetApiRequestContext(new RequestContext { ScopesList = new[] { "CompanyFile" }, OriginalRequestUri = new Uri(uri) });
            return repository;
        }

        /// <summary>The rows of an entity as the company file holds them on disk.</summary>
        public JArray Rows(string entity) => (JArray)JObject.Parse(File.ReadAllText(FilePath))[entity] ?? new JArray();

        public void Dispose()
        {
            // The company file and the container are disposed before the file is deleted.
            CompanyFile?.Dispose();
            _container.Dispose();
            File.Delete(FilePath);
        }

        private sealed class RequestContext : IApiRequestContext
        {
            public string[] ScopesList { get; set; }

            /// <summary>
            /// Every request context gets its own correlation id.
            /// </summary>
            public Guid CorrelationId { get; } = Guid.NewGuid();

            public Uri OriginalRequestUri { get; set; }

            public Guid? MyDotUserId => null;
        }

        /// <summary>
        /// Accepts every message and writes nothing.
        /// </summary>
        private sealed class NullLogWriter : IApiRequestLogWriter
        {
            public IApiRequestContext ApiRequestContext { get; set; }

            public void LogInformation(string message) { }

            public void LogWarning(string message) { }

            public void LogError(LogLevel logLevel, string message, Exception exception) { }
        }
    }
}
