/*
 * Works out a supplier payment line's bill layout. It uses the layout stored on the line when
 * there is one, and otherwise infers it from the line types recorded for the line's purchase
 * event.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.SupplierPaymentExtensions
{
    public static class Extensions
    {
        public static BillLayoutType DetectBillLayoutType(this SupplierPaymentLineDto line, IDictionary<int, List<BusinessEventLineTypes>> purchaseEventLineTypes)
        {
            if (line.Layout.HasValue)
            {
                return (BillLayoutType)line.Layout;
            }

            // A null PurchaseEventRecordId looks up key 0. A record with no entry in the
            // dictionary falls through to None.
            if (purchaseEventLineTypes.TryGetValue(line.PurchaseEventRecordId.GetValueOrDefault(), out var lineTypes))
            {
                if (!lineTypes.Any())
                {
                    return BillLayoutType.None;
                }

                if (lineTypes.Contains(BusinessEventLineTypes.Miscellaneous))
                {
                    return BillLayoutType.Miscellaneous;
                }

                // Description, Subtotal and Header entries are skipped. For example, a list
                // holding only Header and Subtotal yields the default value, which returns None
                // below.
                var firstLineType = lineTypes.FirstOrDefault(l => l != BusinessEventLineTypes.Description
                                                                  && l != BusinessEventLineTypes.Subtotal
                                                                  && l != BusinessEventLineTypes.Header);
                // A real line type whose value equals the enum default is also treated as none
                // found.
                if (firstLineType == default(BusinessEventLineTypes))
                {
                    return BillLayoutType.None;
                }

                return Version2.Extensions.ConvertToBillLayoutType(firstLineType);
            }

            return BillLayoutType.None;
        }
    }
}
