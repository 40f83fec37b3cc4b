/*
 * Builds an Autofac container lazily on the first Resolve call and then reuses it. The container
 * always registers a data-platform telemetry publisher, and registers an IEventEmitter only when
 * an Event Hub configuration exists at build time. Both are singletons created on first
 * resolution, and each emitter is started before it is handed out. Resolve uses ResolveOptional,
 * so asking for a type the container lacks returns null instead of throwing.
 */
using System;
using Autofac;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.Cloud.Configuration;
using VALNEVIK.Huxley.Utilities.DataPlatformTelemetry;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.AccountRight.API.Adapter.Common.Cloud
{
    public class CloudCompanyFileIoC: IIocContainer
    {
        private static readonly ILogger DiagnosticsLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until the first Resolve, which builds it; every later call reuses the same
        /// container and therefore the same singletons.
        /// </summary>
        private IContainer _container;

        private static IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();
            // Checked when the container is built; when this is null, IEventEmitter is not
            // registered and Resolve<IEventEmitter> returns null.
            if (CloudConfiguration.Configuration.EventHubConfiguration != null)
            {
                builder.Register(context =>
                {
                    var telemetryConfiguration = CloudConfiguration.Configuration.EventHubConfiguration;
                    // Re-read when the singleton is first resolved rather than when the container
                    // was built, and the registration yields null if it is null by then.
                    if (telemetryConfiguration == null) { return null; }
                    var eventEmitter = new EventEmitter(telemetryConfiguration.Enabled, telemetryConfiguration.MaxBatchSize, telemetryConfiguration.MinBatchSize, new AzureEventHubDelivery(telemetryConfiguration.ConnectionString));
                    eventEmitter.Start();
                    return eventEmitter;
                })
                    .As<IEventEmitter>().SingleInstance();
            }
            RegisterDataPlatformTelemetry(builder);
            return builder.Build();
        }

        private static void RegisterDataPlatformTelemetry(ContainerBuilder builder)
        {
            builder.Register(context =>
                {
                    try
                    {
                        var config = GetDataPlatformTelemetryConfiguration();
                        // Starts as the no-op delivery and is replaced only when telemetry is
                        // enabled and a Firehose client could be created.
                        IEventDelivery delivery = new NoOpDataPlatformTelemetryDelivery();
                        if (config != null && config.IsEnabled)
                        {
                            var resolver = new DataPlatformTelemetryStreamResolver(config);
                            var firehoseClient = DataPlatformTelemetryEventDelivery.CreateFirehoseClient(config);
                            if (firehoseClient != null)
                            {
                                delivery = new DataPlatformTelemetryEventDelivery(firehoseClient, resolver, config);
                            }
                        }

                        // The emitter's enabled flag follows the configuration even when delivery
                        // stayed the no-op because no Firehose client was created.
                        var emitter = new EventEmitter(config.IsEnabled, config.MaxBatchSize, config.MinBatchSize, delivery);
                        emitter.Start();
                        return new DataPlatformTelemetryPublisher(config, emitter);
                    }
                    catch (Exception ex)
                    {
                        // Any exception during setup is logged and replaced by a disabled
                        // publisher with no emitter, so resolving the publisher does not fail.
                        DiagnosticsLogger.ErrorException("DataPlatformTelemetry: failed to initialise publisher. Telemetry will be disabled.", ex);
                        return new DataPlatformTelemetryPublisher(new DataPlatformTelemetryConfiguration { IsEnabled = false }, null);
                    }
                })
                .As<IDataPlatformTelemetryPublisher>().SingleInstance();
        }

        /// <summary>
        /// Returns a disabled configuration when the cloud settings have no telemetry section;
        /// otherwise passes every setting, including region, AWS keys and stream mappings, to
        /// FromSettings.
        /// </summary>
        private static VALNEVIK.Huxley.Utilities.DataPlatformTelemetry.IDataPlatformTelemetryConfiguration GetDataPlatformTelemetryConfiguration()
        {
            var cloudConfig = CloudConfiguration.Configuration.DataPlatformTelemetryConfiguration;
            if (cloudConfig == null) { return new DataPlatformTelemetryConfiguration { IsEnabled = false }; }
            return DataPlatformTelemetryConfiguration.FromSettings(cloudConfig.IsEnabled, cloudConfig.MaxBatchSize, cloudConfig.MinBatchSize, cloudConfig.MaxPartialFailureRetries, cloudConfig.Region, cloudConfig.AwsAccessKey, cloudConfig.AwsSecretKey, cloudConfig.StreamMappings);
        }

        public T Resolve<T>() where T : class
        {
            if (_container == null) { _container = CreateContainer(); }
            return _container.ResolveOptional<T>();
        }

    }
}
