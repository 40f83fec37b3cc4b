/*
 * Wraps Huxley container and business-object service calls so that the caller can choose to treat
 * warnings as errors. When warningsAsErrors is true, most wrappers call the service overload that
 * returns validation messages and pass those messages to ProcessResults. ProcessResults throws
 * HuxleyValidationException if any message is a hard fail or, when warnings count, a warning. When
 * the flag is false, those wrappers call the overload without a messages list, so ProcessResults
 * is never consulted. The activity-detail wrapper always collects messages instead.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public static class HuxleyExtensions
	{
		public static void ProcessContainer(this ISpendMoneyContainerService @this, ISpendMoneyContainer container, bool warningsAsErrors, out int? updatedId, out string eventId, out System.Guid? updatedUid, out System.Guid savedLifecycleUid)
		{
			// The output ids come from whichever overload runs; if ProcessResults throws
			// afterwards, the caller never sees them.
			if (warningsAsErrors)
			{
				IEnumerable<IValidationResult> messages;

				@this.ProcessContainer(container, out messages, out updatedId, out eventId, out updatedUid, out savedLifecycleUid);

				ProcessResults(messages);
			}
			else
			{
				@this.ProcessContainer(container, out updatedId, out eventId, out updatedUid, out savedLifecycleUid);
			}
		}

		public static void ProcessContainer(this IReceiveMoneyContainerService @this, IReceiveMoneyContainer container, bool warningsAsErrors, out int? updatedId, out string eventId)
		{
			if (warningsAsErrors)
			{
				IEnumerable<IValidationResult> messages;

				@this.ProcessContainer(container, out messages, out updatedId, out eventId);

				ProcessResults(messages);
			}
			else
			{
				@this.ProcessContainer(container, out updatedId, out eventId);
			}
		}
        
        /// <summary>
        /// The Huxley call returns no id, so the id is read from the container after processing.
        /// </summary>
        public static void ProcessContainer(this ITransferMoneyEventContainerService @this, ITransferMoneyEventContainer container, bool warningsAsErrors, out int? updatedId)
        {
            if (warningsAsErrors)
            {
                IEnumerable<IValidationResult> messages;

                @this.ProcessContainer(container, out messages);

                ProcessResults(messages);
            }
            else
            {
                @this.ProcessContainer(container);
            }

            // Read after processing, so it is the event id that the container holds once the
            // service has run, on either branch.
            updatedId = container.TransferMoneyEvent.Id;
        }

		/// <summary>
		/// Unlike the other wrappers, this always collects messages and passes the flag on. Hard
		/// fails throw even when warningsAsErrors is false; warnings throw only when it is true.
		/// </summary>
		public static void ProcessContainer(this IActivityDetailContainerService @this, IActivityDetailContainer container, bool warningsAsErrors, out int updatedId)
		{
			IEnumerable<IValidationResult> messages;

			@this.ProcessContainer(container, out messages, out updatedId);

			ProcessResults(messages, warningsAsErrors);
		}

		/// <summary>
		/// The messages overload and the plain overload fill the same five outputs, so callers get
		/// them on either branch.
		/// </summary>
		public static void ProcessContainer(this IPurchaseContainerService @this, IPurchaseBillContainer container, bool warningsAsErrors, out int savedId, out int savedCardId, out string savedEventId, out System.Guid savedLifecycleUid, out System.Guid savedUid)
		{
            if (warningsAsErrors)
            {
                IEnumerable<IValidationResult> messages;

                @this.ProcessContainer(container, out messages, out savedId, out savedCardId, out savedEventId, out savedLifecycleUid, out savedUid);

                ProcessResults(messages);
            }
            else
            {
                @this.ProcessContainer(container, out savedId, out savedCardId, out savedEventId, out savedLifecycleUid, out savedUid);
            }
		}


        /// <summary>
        /// Insert into the Huxley service.
        /// </summary>
        public static THuxleyAggregate InsertItem<THuxleyAggregate>(this IBusinessObjectService<THuxleyAggregate> @this,
            THuxleyAggregate huxleyAggregate, bool warningsAsErrors)
            where THuxleyAggregate : class, IAggregateRoot
        {
			return @this.InsertItem(huxleyAggregate);
		}

        /// <summary>
        /// Update into the Huxley service, if warnings exists, they are treated as error.
        /// An <see cref="HuxleyValidationException"/> will be thrown if there is a warning or error
        /// </summary>
        /// <returns>updated THuxleyAggregate</returns>
        public static THuxleyAggregate UpdateItem<THuxleyAggregate>(this IBusinessObjectService<THuxleyAggregate> @this,
			THuxleyAggregate huxleyAggregate, bool warningsAsErrors)
            where THuxleyAggregate : class, IAggregateRoot
		{
		    // The messages are checked only after UpdateItem has returned, so a throw discards the
		    // returned aggregate.
		    if (warningsAsErrors)
		    {
		        IEnumerable<IValidationResult> messages;
		        var result = @this.UpdateItem(huxleyAggregate, out messages);
		        ProcessResults(messages);
		        return result;
		    }

		    return @this.UpdateItem(huxleyAggregate);
		}

        /// <summary>
        /// Delete into the Huxley service, if warnings exists, they are treated as error.
        /// An <see cref="HuxleyValidationException"/> will be thrown if there is a warning or error
        /// </summary>
        public static void DeleteItem<THuxleyAggregate>(this IBusinessObjectService<THuxleyAggregate> @this,
            int itemToDelete, bool warningsAsErrors)
            where THuxleyAggregate : class, IAggregateRoot
        {
            // With the flag set, any hard fail or warning from the delete throws after the call;
            // without it, the plain overload runs unchecked.
            if (warningsAsErrors)
            {
                IEnumerable<IValidationResult> messages;
                @this.DeleteItem(itemToDelete, out messages);
                ProcessResults(messages);
                return;
            }

            @this.DeleteItem(itemToDelete);
        }

		/// <summary>
		/// Same pattern as the generic DeleteItem, for record-journal containers.
		/// </summary>
		public static void DeleteItem(this IRecordJournalContainerService @this, int itemToDelete, bool warningsAsErrors)
		{
			if (warningsAsErrors)
			{
				IEnumerable<IValidationResult> messages;
				@this.DeleteItem(itemToDelete, out messages);
				ProcessResults(messages);
				return;
			}

			@this.DeleteItem(itemToDelete);
		}

		/// <summary>
		/// Null results never throw. For example, a list holding only a Warning throws under the
		/// default true but not when false, and a single HardFail always throws.
		/// </summary>
		public static void ProcessResults(IEnumerable<IValidationResult> results, bool warningsAsErrors = true)
        {
            if (results != null && results.Any(t => t.Severity == Severity.HardFail ||
                                                    (warningsAsErrors && t.Severity == Severity.Warning)))
            {
                // The exception carries the whole list, including results that did not trigger it.
                throw new HuxleyValidationException(results);
            }
        }
	}
}
