// Stand-in for AccountRight Live's notification business layer (VALNEVIK.ARLive): the notification service that queues
// business operations (such as a request to e-mail documents of a cloud company file) on a named queue, the
// notification request operation, and the dynamic type factory that makes instances of its API interfaces. The queue
// (an Azure queue in the product) is a queue of the process here: what was added stays on it, by queue name, for a
// reader of the queue (Pending).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.BusinessLayer.API.Services;
using VALNEVIK.ARLive.BusinessOperations;
using VALNEVIK.Huxley.API.ApplicationServices.Notification;

namespace VALNEVIK.ARLive.BusinessOperations
{
    /// <summary>A piece of work for the online services, queued to be done later.</summary>
    public interface IBusinessOperation
    {
        /// <summary>The cloud company file the work is for.</summary>
        Guid CompanyFileGuid { get; }
    }

    /// <summary>A request to send the notifications (e-mailed documents) of a cloud company file.</summary>
    public class NotificationRequestBusinessOperation : IBusinessOperation
    {
        public NotificationRequestBusinessOperation(Guid companyFileGuid, IEnumerable<INotificationDetails> notifications)
        {
            CompanyFileGuid = companyFileGuid;
            Notifications = (notifications ?? throw new ArgumentNullException(nameof(notifications))).ToList();
        }

        public Guid CompanyFileGuid { get; }

        public IList<INotificationDetails> Notifications { get; }
    }
}

namespace VALNEVIK.ARLive.BusinessLayer.API.Services
{
    public interface INotificationService
    {
        /// <summary>Queues the operation.</summary>
        void AddBusinessOperation(IBusinessOperation businessOperation);
    }
}

namespace VALNEVIK.ARLive.BusinessLayer.Implementation.Services.Notification
{
    /// <summary>Queues business operations on the named queue (a queue of the process).</summary>
    public class NotificationService : INotificationService
    {
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<IBusinessOperation>> Queues =
            new ConcurrentDictionary<string, ConcurrentQueue<IBusinessOperation>>(StringComparer.OrdinalIgnoreCase);

        private readonly string _queueName;

        public NotificationService(string queueName, string queueCredentials)
        {
            if (string.IsNullOrWhiteSpace(queueName))
                throw new ArgumentException("No notification queue is configured (the OnlineEmailQueueName setting).", nameof(queueName));
            _queueName = queueName;
            QueueCredentials = queueCredentials;
        }

        public string QueueCredentials { get; }

        public void AddBusinessOperation(IBusinessOperation businessOperation)
        {
            if (businessOperation == null)
                throw new ArgumentNullException(nameof(businessOperation));
            Queues.GetOrAdd(_queueName, _ => new ConcurrentQueue<IBusinessOperation>()).Enqueue(businessOperation);
        }

        /// <summary>The operations on the queue, oldest first.</summary>
        public static IReadOnlyList<IBusinessOperation> Pending(string queueName)
            => Queues.TryGetValue(queueName, out var queue) ? queue.ToList() : new List<IBusinessOperation>();
    }
}

namespace VALNEVIK.ARLive.Dynamic
{
    /// <summary>Makes instances of the API interfaces of the notification business layer: the stand-in's class of each.</summary>
    public static class ARLiveDynamicType<T> where T : class
    {
        private static readonly IDictionary<Type, Type> Implementations = new Dictionary<Type, Type>
        {
            [typeof(INotificationDetails)] = typeof(NotificationDetails),
            [typeof(IEmailMessage)] = typeof(EmailMessage),
            [typeof(IEmailMessageTo)] = typeof(EmailMessageTo)
        };

        public static T NewInstance()
        {
            if (!Implementations.TryGetValue(typeof(T), out var implementation))
                throw new NotSupportedException($"The stand-in makes no {typeof(T).Name}.");
            return (T)Activator.CreateInstance(implementation);
        }
    }
}
