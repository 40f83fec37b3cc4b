// Stand-in for Huxley's record journal container service: saves a general journal through the general accounting
// service (the same BusinessEvent rows, see GeneralAccountingService.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class RecordJournalContainerService : IRecordJournalContainerService
    {
        private readonly GeneralAccountingService _generalAccountingService;

        public RecordJournalContainerService(CompanyFile companyFile)
        {
            _generalAccountingService = new GeneralAccountingService(companyFile);
        }

        public bool ProcessContainer(RecordJournalContainer container, out IEnumerable<IValidationResult> validationResults, out int? updatedId)
        {
            try
            {
                ProcessContainer(container, out updatedId);
                validationResults = Enumerable.Empty<IValidationResult>();
                return true;
            }
            catch (HuxleyValidationException e)
            {
                validationResults = e.ValidationResults;
                updatedId = null;
                return false;
            }
        }

        public void ProcessContainer(RecordJournalContainer container, out int? updatedId)
        {
            var generalJournal = container?.GeneralAccountingEvent
                ?? throw new ArgumentException("The container has no general journal.", nameof(container));
            if (generalJournal.Id == 0)
            {
                updatedId = _generalAccountingService.InsertItem(generalJournal).Id;
            }
            else
            {
                _generalAccountingService.UpdateItem(generalJournal);
                updatedId = generalJournal.Id;
            }
        }

        public void DeleteItem(int id, bool warningsAsErrors) => _generalAccountingService.DeleteItem(id, warningsAsErrors);
    }
}
