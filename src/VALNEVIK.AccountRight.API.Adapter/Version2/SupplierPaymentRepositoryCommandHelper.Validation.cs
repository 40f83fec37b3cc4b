using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class SupplierPaymentRepositoryCommandHelper
    {
        /// <summary>
        /// A line must name a bill (or, for an order line, a purchase order) of the company file.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidatePurchaseLink(IDictionary<Guid, Tuple<int, int?>> billsMap,
            IDictionary<Guid, Tuple<int, int?>> ordersMap, SupplierPaymentLine line, int index)
        {
            var map = line.Type == SupplierPaymentLineType.PurchaseOrder ? ordersMap : billsMap;
            if (line.Purchase == null || !map.ContainsKey(line.Purchase.UID))
            {
                yield return new ValidationResult(ValidationErrorCodes.LinkNotFound, R<SupplierPayment>.N(p => p.Lines, index).PathCombine("Purchase.UID"));
            }
        }
    }
}
