// Stand-in for Huxley's general accounting service: general journals and the tax on their lines.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IGeneralAccountingService : IBusinessObjectService<IGeneralAccountingEvent>
    {
    }

    public interface IGeneralAccountingServiceLocalTax : IGeneralAccountingService
    {
        /// <summary>A new, empty line.</summary>
        IGeneralAccountingEventLine GetLine();

        /// <summary>Sets the tax of line lineIndex from its tax exclusive amount; a null tax code removes the tax.</summary>
        void SetTaxLocally(IGeneralAccountingEvent generalAccountingEvent, int lineIndex, ITaxCode taxCode, bool isTaxCollected, IDictionary<int, ITaxCode> taxCodes);

        /// <summary>Sets the tax of line lineIndex from the tax inclusive amount, and the line's amount to its tax exclusive part.</summary>
        void SetTaxLocally(IGeneralAccountingEvent generalAccountingEvent, int lineIndex, ITaxCode taxCode, bool isTaxCollected, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes);
    }
}
