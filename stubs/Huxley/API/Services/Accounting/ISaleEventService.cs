// Stand-in for Huxley's sale event (invoice) service, the tax it works out locally on a line, the tax service that works
// out the tax of an amount.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ISaleEventService : IBusinessObjectService<ISaleEvent>
    {
        /// <summary>A new, empty service line.</summary>
        ISaleEventLine GetNewLine();

        ISaleEventItemLine GetNewItemLine();

        ISaleEventProfessionalLine GetNewProfessionalLine();

        ISaleEventMiscellaneousLine GetNewMiscellaneousLine();

        ISaleEventTimeBillingLine GetNewTimeBillingLine();

        ISaleEventFreightLine GetNewFreightLine();

        ISaleEventHeaderLine GetNewHeaderLine();

        ISaleEventSubTotalLine GetNewSubTotalLine();

        /// <summary>A new sale charging a customer for paying late (a finance charge), dated today.</summary>
        ISaleEvent GetNewFinanceCharge();

        /// <summary>A new credit sale for a discount (tax inclusive) given on paying the sale, as its first line is taxed.</summary>
        ISaleEvent GetNewDiscount(ISaleEvent sale, decimal discount);

        /// <summary>A new credit sale for a discount (tax inclusive) given on paying the order, to its deposits collected.</summary>
        ISaleEvent GetNewDiscount(ISaleOrder order, decimal discount);

        /// <summary>Sets the online payment method (an OnlineOption number) of the local currency sales dated on or after
        /// the cutoff date that are not paid in full; the number of sales changed.</summary>
        int UpdateOnlinePaymentMethod(DateTime cutoffDate, int onlinePaymentMethod);
    }

    /// <summary>Works out the tax of a line of an aggregate from the tax code alone (no tax rules of the company file).</summary>
    public interface ITaxLocalOnlyService<T>
    {
        /// <summary>Sets the tax of line lineIndex from its tax exclusive amount; a null tax code removes the tax.</summary>
        void SetTaxLocally(T aggregate, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes);

        /// <summary>Sets the tax of line lineIndex from the tax inclusive amount, and the line's amount to its tax exclusive part.</summary>
        void SetTaxLocally(T aggregate, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes);
    }

    public interface ISaleEventServiceLocalTax : ISaleEventService, ITaxLocalOnlyService<ISaleEvent>
    {
    }

    /// <summary>Works out the tax of an amount under a tax code.</summary>
    public interface ITaxServiceLocal
    {
        /// <summary>
        /// The tax of the amount under the tax code (none for a null code): of a tax inclusive amount (the tax part of it)
        /// unless isTaxExclusive is true and isOriginalTaxInclusive false, when the amount is tax exclusive. The date and
        /// the tax codes (for consolidated codes) are not needed by the stand-in's rate-only tax.
        /// </summary>
        ITaxTransaction CreateTaxTransaction(ITaxCode taxCode, DateTime date, decimal amount, bool isTaxExclusive = false,
            bool isTaxCollected = true, IDictionary<int, ITaxCode> taxCodes = null, bool isOriginalTaxInclusive = false);
    }
}
