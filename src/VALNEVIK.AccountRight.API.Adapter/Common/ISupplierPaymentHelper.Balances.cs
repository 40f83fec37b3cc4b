using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Version2.Services;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial interface ISupplierPaymentHelper
    {
        /// <summary>The bills with the UIDs, each with its balance due and currency.</summary>
        IEnumerable<BillBalance> GetBillsBalances(ApiCompanyFile apiCompanyFile, Guid[] billUids);

        /// <summary>
        /// The bills with the UIDs, each with its balance due (in the bill's currency when foreign) and supplier.
        /// </summary>
        IEnumerable<BillBalanceWithCard> GetBillsBalancesAndSuppliers(ApiCompanyFile apiCompanyFile, Guid[] billUids, bool foreign);

        /// <summary>
        /// The supplier (UID and display ID) of each bill or purchase order with the UIDs, in the order given; a UID that
        /// names neither gives an empty supplier.
        /// </summary>
        Tuple<Guid, string>[] GetPaymentLinesSuppliersUIDs(ApiCompanyFile apiCompanyFile, Guid[] purchaseUids);
    }
}
