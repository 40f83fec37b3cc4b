// Stand-in for Huxley's cloud configuration: the stand-in runs no cloud service, so it has no cloud sections.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Cloud.Configuration
{
    public sealed class CloudConfiguration
    {
        /// <summary>The cloud configuration of this process: none of its sections is configured here.</summary>
        public static CloudConfiguration Configuration { get; } = new CloudConfiguration();

        public EventHubConfiguration EventHubConfiguration { get; private set; }

        public DataPlatformTelemetrySettings DataPlatformTelemetryConfiguration { get; private set; }
    }

    public sealed class EventHubConfiguration
    {
        public bool Enabled { get; set; }

        public int MaxBatchSize { get; set; }

        public int MinBatchSize { get; set; }

        public string ConnectionString { get; set; }
    }

    public sealed class DataPlatformTelemetrySettings
    {
        public bool IsEnabled { get; set; }

        public int MaxBatchSize { get; set; }

        public int MinBatchSize { get; set; }

        public int MaxPartialFailureRetries { get; set; }

        public string Region { get; set; }

        public string AwsAccessKey { get; set; }

        public string AwsSecretKey { get; set; }

        public IDictionary<string, string> StreamMappings { get; set; }
    }
}
