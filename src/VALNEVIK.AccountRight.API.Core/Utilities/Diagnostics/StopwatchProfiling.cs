/*
 * Times a block of work: the constructor starts a stopwatch, and disposing at the end of a using
 * block stops it and writes one information line to the request log. With no log writer the time
 * is still measured but nothing is written.
 */
using System;
using System.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics
{
    /// <summary>
    /// Times the operation within its using block and writes the elapsed time to the request log.
    /// </summary>
    public sealed class StopwatchProfiling : IDisposable
    {
        /// <summary>
        /// May be null; Dispose then skips the log line but still stops the stopwatch.
        /// </summary>
        private readonly IApiRequestLogWriter _logWriter;
        private readonly string _operation;
        private readonly Stopwatch _stopwatch;

        public StopwatchProfiling(IApiRequestLogWriter logWriter, string operation)
        {
            _logWriter = logWriter;
            _operation = operation;
            // Timing starts here, so the figure covers everything between construction and
            // Dispose.
            _stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            // A second Dispose finds the stopwatch stopped and returns, so each instance writes at
            // most one line.
            if (!_stopwatch.IsRunning)
            {
                return;
            }

            _stopwatch.Stop();
            // For operation "Load accounts" and 42 ms elapsed this writes "Load accounts took 42
            // ms.".
            _logWriter?.LogInformation($"{_operation} took {_stopwatch.ElapsedMilliseconds} ms.");
        }
    }
}
