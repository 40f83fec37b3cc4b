// Stand-in for Huxley's record journal container (a general journal to save) and its container service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>A general journal to insert (record id 0) or update.</summary>
    public class RecordJournalContainer
    {
        public IGeneralAccountingEvent GeneralAccountingEvent { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRecordJournalContainerService
    {
        /// <summary>Saves the container's journal; validation errors (and warnings) come back in validationResults and
        /// give false; updatedId is the journal's record id when saved.</summary>
        bool ProcessContainer(RecordJournalContainer container, out IEnumerable<IValidationResult> validationResults, out int? updatedId);

        /// <summary>Saves the container's journal; validation errors throw a HuxleyValidationException.</summary>
        void ProcessContainer(RecordJournalContainer container, out int? updatedId);

        void DeleteItem(int id, bool warningsAsErrors);
    }
}
