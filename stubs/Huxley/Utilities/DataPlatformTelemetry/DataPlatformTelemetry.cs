// Stand-in for Huxley's data platform telemetry (events sent to AWS Kinesis Firehose); the stand-in has no AWS client,
// so telemetry that is switched on finds no client and falls back to no delivery.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Utilities.EventEmitter;

namespace VALNEVIK.Huxley.Utilities.DataPlatformTelemetry
{
    public interface IDataPlatformTelemetryConfiguration
    {
        bool IsEnabled { get; }

        int MaxBatchSize { get; }

        int MinBatchSize { get; }
    }

    public sealed class DataPlatformTelemetryConfiguration : IDataPlatformTelemetryConfiguration
    {
        public bool IsEnabled { get; set; }

        public int MaxBatchSize { get; set; }

        public int MinBatchSize { get; set; }

        public int MaxPartialFailureRetries { get; set; }

        public string Region { get; set; }

        public string AwsAccessKey { get; set; }

        public string AwsSecretKey { get; set; }

        public IDictionary<string, string> StreamMappings { get; set; }

        public static DataPlatformTelemetryConfiguration FromSettings(bool isEnabled, int maxBatchSize, int minBatchSize, int maxPartialFailureRetries,
            string region, string awsAccessKey, string awsSecretKey, IDictionary<string, string> streamMappings)
            => new DataPlatformTelemetryConfiguration
            {
                IsEnabled = isEnabled,
                MaxBatchSize = maxBatchSize,
                MinBatchSize = minBatchSize,
                MaxPartialFailureRetries = maxPartialFailureRetries,
                Region = region,
                AwsAccessKey = awsAccessKey,
                AwsSecretKey = awsSecretKey,
                StreamMappings = streamMappings ?? new Dictionary<string, string>()
            };
    }

    /// <summary>A client of AWS Kinesis Firehose.</summary>
    public interface IFirehoseClient
    {
    }

    /// <summary>Finds the stream an event goes to from the configuration's stream mappings.</summary>
    public sealed class DataPlatformTelemetryStreamResolver
    {
        private readonly IDataPlatformTelemetryConfiguration _configuration;

        public DataPlatformTelemetryStreamResolver(IDataPlatformTelemetryConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Resolve(string eventType)
            => (_configuration as DataPlatformTelemetryConfiguration)?.StreamMappings != null
               && ((DataPlatformTelemetryConfiguration)_configuration).StreamMappings.TryGetValue(eventType, out var stream) ? stream : null;
    }

    public sealed class DataPlatformTelemetryEventDelivery : IEventDelivery
    {
        public DataPlatformTelemetryEventDelivery(IFirehoseClient client, DataPlatformTelemetryStreamResolver resolver, IDataPlatformTelemetryConfiguration configuration)
        {
            throw new NotSupportedException("Kinesis Firehose delivery is not available here.");
        }

        /// <summary>There is no AWS SDK in the stand-in: no client, and the caller falls back to no delivery.</summary>
        public static IFirehoseClient CreateFirehoseClient(IDataPlatformTelemetryConfiguration configuration) => null;

        public void Deliver(IReadOnlyList<object> events)
        {
            throw new NotSupportedException("Kinesis Firehose delivery is not available here.");
        }
    }

    /// <summary>Telemetry that is switched off: events go nowhere.</summary>
    public sealed class NoOpDataPlatformTelemetryDelivery : IEventDelivery
    {
        public void Deliver(IReadOnlyList<object> events)
        {
        }
    }

    public interface IDataPlatformTelemetryPublisher
    {
        void Publish(object telemetryEvent);
    }

    public sealed class DataPlatformTelemetryPublisher : IDataPlatformTelemetryPublisher
    {
        private readonly IDataPlatformTelemetryConfiguration _configuration;
        private readonly IEventEmitter _emitter;

        public DataPlatformTelemetryPublisher(IDataPlatformTelemetryConfiguration configuration, IEventEmitter emitter)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _emitter = emitter;
        }

        public void Publish(object telemetryEvent)
        {
            if (_configuration.IsEnabled)
                _emitter?.Emit(telemetryEvent);
        }
    }
}
