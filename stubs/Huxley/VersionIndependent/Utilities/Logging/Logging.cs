// Stand-in for Huxley's diagnostics logging: a logger per class writing errors to standard error.
using System;
using System.Diagnostics;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    public interface ILogger
    {
        void ErrorException(string message, Exception exception);
    }

    public static class LogManager
    {
        /// <summary>A logger named after the calling class.</summary>
        public static ILogger GetCurrentClassLogger()
        {
            var caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new ErrorLogger(caller?.FullName ?? "Huxley");
        }

        private sealed class ErrorLogger : ILogger
        {
            private readonly string _name;

            public ErrorLogger(string name)
            {
                _name = name;
            }

            public void ErrorException(string message, Exception exception)
            {
                Console.Error.WriteLine($"{_name}: {message} {exception?.GetType().Name}: {exception?.Message}");
            }
        }
    }
}
