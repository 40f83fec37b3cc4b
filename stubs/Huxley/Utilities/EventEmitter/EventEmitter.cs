// Stand-in for Huxley's telemetry event emitter: batches events for a delivery. The stand-in has no event hub.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.EventEmitter
{
    public interface IEventDelivery
    {
        void Deliver(IReadOnlyList<object> events);
    }

    public interface IEventEmitter
    {
        void Emit(object telemetryEvent);
    }

    public sealed class EventEmitter : IEventEmitter
    {
        private readonly bool _enabled;
        private readonly int _maxBatchSize;
        private readonly int _minBatchSize;
        private readonly IEventDelivery _delivery;
        private readonly List<object> _pending = new List<object>();
        private bool _started;

        public EventEmitter(bool enabled, int maxBatchSize, int minBatchSize, IEventDelivery delivery)
        {
            _enabled = enabled;
            _maxBatchSize = Math.Max(1, maxBatchSize);
            _minBatchSize = Math.Max(1, Math.Min(minBatchSize, _maxBatchSize));
            _delivery = delivery;
        }

        public void Start()
        {
            _started = true;
        }

        /// <summary>Queues the event; a full batch goes to the delivery once started.</summary>
        public void Emit(object telemetryEvent)
        {
            if (!_enabled || _delivery == null)
                return;
            lock (_pending)
            {
                _pending.Add(telemetryEvent);
                if (!_started || _pending.Count < _minBatchSize)
                    return;
                var batch = _pending.GetRange(0, Math.Min(_maxBatchSize, _pending.Count));
                _pending.RemoveRange(0, batch.Count);
                _delivery.Deliver(batch);
            }
        }
    }

    /// <summary>Delivery to an Azure event hub; there is none to reach from the stand-in.</summary>
    public sealed class AzureEventHubDelivery : IEventDelivery
    {
        public AzureEventHubDelivery(string connectionString)
        {
            throw new NotSupportedException("Azure event hub delivery is not available here.");
        }

        public void Deliver(IReadOnlyList<object> events)
        {
            throw new NotSupportedException("Azure event hub delivery is not available here.");
        }
    }
}
