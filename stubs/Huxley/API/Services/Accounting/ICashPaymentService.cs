// Stand-in for Huxley's cash payment (spend money) and cash receipt (receive money) services.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashPaymentService : IBusinessObjectService<ICashPaymentEvent>
    {
        /// <summary>A new, empty line.</summary>
        ICashPaymentEventLine GetNewLine();

        /// <summary>The next payment number of the account paid from.</summary>
        string GetNextEventId(int accountId);
    }

    public interface ICashPaymentServiceLocalTax : ICashPaymentService
    {
        /// <summary>Sets the tax of line lineIndex from its tax exclusive amount; a null tax code removes the tax.</summary>
        void SetTaxLocally(ICashPaymentEvent cashPaymentEvent, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes);

        /// <summary>Sets the tax of line lineIndex from the tax inclusive amount, and the line's amount to its tax exclusive part.</summary>
        void SetTaxLocally(ICashPaymentEvent cashPaymentEvent, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes);
    }

    public interface ICashReceiptService : IBusinessObjectService<ICashReceiptEvent>
    {
        /// <summary>A new, empty line.</summary>
        ICashReceiptEventLine GetNewLine();
    }

    public interface ICashReceiptServiceLocalTax : ICashReceiptService
    {
        /// <summary>Sets the tax of line lineIndex from its tax exclusive amount; a null tax code removes the tax.</summary>
        void SetTaxLocally(ICashReceiptEvent cashReceiptEvent, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes);

        /// <summary>Sets the tax of line lineIndex from the tax inclusive amount, and the line's amount to its tax exclusive part.</summary>
        void SetTaxLocally(ICashReceiptEvent cashReceiptEvent, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes);
    }
}
