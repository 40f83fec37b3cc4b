/*
 * Runs one repository call against a company file from the command line and prints the result as
 * indented JSON. Main builds an Autofac container from the version 1 or version 2 adapter module
 * and a log writer that writes to standard error, then opens and logs in to the company file and
 * passes both to Call. Call finds the contract by name, finds the registered repository for it,
 * gives the repository a request context, checks the licence before any write, and calls the
 * chosen method through reflection. Main returns 0 on success, 1 on any exception and 2 when fewer
 * than five arguments are given.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Http.OData.Query;
using Autofac;
using Autofac.Core;
using Newtonsoft.Json;
using NLog;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Example
{
    /// <summary>
    /// The API service's part, and no more: a container with one adapter module, a company file opened and
    /// logged in to, and one call of the repository registered for a contract.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Main checks only that the first argument equals "2"; any other value, not just "1",
        /// selects version 1.
        /// </summary>
        private const string Usage = "usage: example 1|2 <company file> <user> <password> <contract> [<query> | get <id> | save <json file> | delete <id>]";

        public static int Main(string[] args)
        {
            // The first five arguments are version, company file, user, password and contract. Any
            // further arguments form the action, and with none the whole range is listed.
            if (args.Length < 5)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            try
            {
                var builder = new ContainerBuilder();
                // Only "2" registers the version 2 module; every other value registers version 1,
                // while Call still builds the contract namespace from the raw argument.
                builder.RegisterModule(args[0] == "2" ? (IModule)new Adapter.Version2.HuxleyAdapterModule() : new Adapter.Version1.HuxleyAdapterModule());
                builder.RegisterType<StandardErrorLogWriter>().As<IApiRequestLogWriter>();

                // The nested usings dispose the company file before the container that produced
                // it.
                using (var container = builder.Build())
                using (var companyFile = container.Resolve<ICompanyFileInstantiator>().CreateCompanyFileInstance(
                           new CompanyFileConnectionContext { DatabaseName = args[1], Username = args[2], Password = args[3] }))
                {
                    // A null company file is taken as a failed login. The using statement skips
                    // disposing a null, and the exception sends control to the catch, which
                    // returns 1.
                    if (companyFile == null)
                    {
                        throw new InvalidOperationException($"The user {args[2]} could not log in to {args[1]}");
                    }

                    // Skip(5) gives the action: empty for a full list, one OData query string, or
                    // a verb followed by its argument.
                    var result = Call(container, companyFile, args[0], args[4], args.Skip(5).ToArray());
                    Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
                }

                return 0;
            }
            catch (Exception e)
            {
                // Exceptions from a repository method called through MethodInfo.Invoke arrive
                // wrapped in TargetInvocationException, so one level is unwrapped to print the
                // repository's own error.
                var error = e is TargetInvocationException ? e.InnerException : e;
                Console.Error.WriteLine($"{error.GetType().Name}: {error.Message}");
                return 1;
            }
        }

        private static object Call(IContainer container, IApiCompanyFile companyFile, string version, string contract, string[] action)
        {
            // The contract is matched by its simple name among all types in the assembly that
            // declares IApiCompanyFile. A generic contract must be given with its arity suffix, as
            // in Name`1. SingleOrDefault throws InvalidOperationException when two types match.
            var contractType = typeof(IApiCompanyFile).Assembly.GetTypes()
                .SingleOrDefault(t => t.Namespace == $"VALNEVIK.AccountRight.API.Version{version}.Contracts" && t.Name == contract)
                ?? throw new ArgumentException($"No contract {contract} in version {version}");

            // Scans every typed service for a generic type with three type arguments whose middle
            // argument is the contract, or a closed form of it. The first match enumerated is
            // used.
            var service = container.ComponentRegistry.Registrations
                .SelectMany(r => r.Services.OfType<TypedService>())
                .Select(s => s.ServiceType)
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericArguments().Length == 3
                                     && (t.GetGenericArguments()[1] == contractType || t.GetGenericArguments()[1].IsGenericType && t.GetGenericArguments()[1].GetGenericTypeDefinition() == contractType))
                ?? throw new ArgumentException($"No repository is registered for {contract}");
            // From here on, deserialising for save or execute and building the OData options both
            // use this closed type.
            contractType = service.GetGenericArguments()[1]; // the closed type the module registers, for a generic contract
            var repository = container.Resolve(service);
            // The request as the API service would have it: a query (report parameters included, such as asOfDate) in its
            // query string, otherwise a URI naming the contract and the action's arguments.
            (repository as IApiRequestContextSupport)?.SetApiRequestContext(new RequestContext
            {
                OriginalRequestUri = action.Length == 1
                    ? new Uri($"http://localhost/{contract}?{action[0]}")
                    : new Uri("https://localhost/accountright/example/" + string.Join("/", new[] { contract }.Concat(action.Select(Uri.EscapeDataString))))
            });

            // Operation repositories take one extra argument on Get and GetRange, passed as null
            // below, so each call picks its argument list from this flag.
            var isOperation = service.GetGenericTypeDefinition() == typeof(IOperationRepository<,,>);
            // Zero or one action argument means a list. An unrecognised verb followed by an
            // argument also lands in the list branch, with no query options.
            var verb = action.Length > 1 ? action[0] : "list";
            // The licence is checked before any write verb runs, so a read-only file fails before
            // the JSON file is read.
            if ((verb == "save" || verb == "delete" || verb == "execute") && container.Resolve<ICompanyFileLicenceRepository<IApiCompanyFile>>().IsReadOnly(companyFile))
            {
                throw new InvalidOperationException("The company file is read-only: its licence does not allow writes");
            }

            switch (verb)
            {
                case "get":
                    return isOperation
                        ? Invoke(service, repository, "Get", companyFile, action[1], null)
                        : Invoke(service, repository, "Get", companyFile, action[1]);
                case "save":
                    // The JSON is deserialised straight to the contract type, so its property
                    // names must match the contract's.
                    var instance = JsonConvert.DeserializeObject(File.ReadAllText(action[1]), contractType);
                    // Version 2 calls SaveByUid with true as its last argument; version 1 calls
                    // Save with null. The repository's return value is printed.
                    return version == "2"
                        ? Invoke(service, repository, "SaveByUid", companyFile, instance, true)
                        : Invoke(service, repository, "Save", companyFile, instance, null);
                case "execute":
                    return Invoke(service, repository, "Execute", companyFile, JsonConvert.DeserializeObject(File.ReadAllText(action[1]), contractType));
                case "delete":
                    // Version 2's Delete takes a new OperationContext before the id. Delete's
                    // return value is dropped, and the id is echoed back.
                    if (version == "2")
                        Invoke(service, repository, "Delete", companyFile, new OperationContext(), action[1]);
                    else
                        Invoke(service, repository, "Delete", companyFile, action[1]);
                    return new { Deleted = action[1] };
                default:
                    // The API service hands the request's OData query to the repository, then applies it to what comes back.
                    var options = action.Length == 1 ? QueryOptions(version, contractType, action[0]) : null;
                    // GetRange's result is cast to IQueryable; a result of any other type throws
                    // InvalidCastException here.
                    var range = (IQueryable)(isOperation
                        ? Invoke(service, repository, "GetRange", companyFile, null, options)
                        : Invoke(service, repository, "GetRange", companyFile, options));
                    // When a query was given, the options filter, sort and page the returned
                    // range. ToList runs the query while the company file is still open.
                    return (options?.ApplyTo(range) ?? range).Cast<object>().ToList();
            }
        }

        /// <summary>
        /// Version 2 builds ApiODataQueryOptions closed over the contract by reflection, passing
        /// the query text as its single constructor argument. Version 1 passes the text and the
        /// contract type to ODataQueryOptions.
        /// </summary>
        private static ODataQueryOptions QueryOptions(string version, Type contractType, string query) => version == "2"
            ? (ODataQueryOptions)Activator.CreateInstance(typeof(ApiODataQueryOptions<>).MakeGenericType(contractType), query)
            : new ODataQueryOptions(query, contractType);

        /// <summary>
        /// Matches on method name and argument count only, checking the service interface first and
        /// then each interface of the repository's class, and takes the first hit. Overloads with
        /// the same count are not told apart by type. When nothing matches, First throws
        /// InvalidOperationException.
        /// </summary>
        private static object Invoke(Type service, object repository, string name, params object[] arguments)
        {
            var method = new[] { service }.Concat(repository.GetType().GetInterfaces())
                .SelectMany(i => i.GetMethods())
                .First(m => m.Name == name && m.GetParameters().Length == arguments.Length);
            return method.Invoke(repository, arguments);
        }

        /// <summary>A request made with the scope of the whole company file.</summary>
        private class RequestContext : IApiRequestContext
        {
            /// <summary>
            /// Every read returns a new one-element array holding the company-file scope.
            /// </summary>
            public string[] ScopesList => new[] { "CompanyFile" };

            /// <summary>
            /// Each context gets a new id, so each Call has its own.
            /// </summary>
            public Guid CorrelationId { get; } = Guid.NewGuid();

            public Uri OriginalRequestUri { get; set; }

            public Guid? MyDotUserId => null;
        }

        private class StandardErrorLogWriter : IApiRequestLogWriter
        {
            public IApiRequestContext ApiRequestContext { get; set; }

            public void LogInformation(string message) => Console.Error.WriteLine("info: " + message);

            public void LogWarning(string message) => Console.Error.WriteLine("warning: " + message);

            /// <summary>
            /// The exception's message is appended only when an exception is given; without one,
            /// the line ends in a trailing space.
            /// </summary>
            public void LogError(LogLevel logLevel, string message, Exception exception) => Console.Error.WriteLine($"{logLevel}: {message} {exception?.Message}");
        }
    }
}
