using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class DebitSettlementRepositoryCommandHelper
    {
        /// <summary>
        /// A line applies the debit to a bill or a purchase order of the company file; a bill must not be in debit itself, and
        /// neither may be in a foreign currency.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateLine(DebitSettlementLine line, DebitSettlementDataContext context, string fullPath)
        {
            // Errors about a missing bill or order point at the Purchase.UID field under this
            // line's own path.
            var purchasePath = fullPath.PathCombine("Purchase.UID");
            // Order lines are looked up as purchase orders, and every other line type as a bill.
            // The currency check runs only when a purchase link is given, because the existence
            // check above already reports a missing one.
            return DebitSettlementValidator.LineTypeIsBillOrOrder(line, fullPath)
                .Concat(line.Type == DebitSettlementLineType.Order
                    ? BillValidator.NonNullPurchaseExists(line.Purchase, context.GetOrderId, purchasePath)
                    : BillValidator.NonNullPurchaseExists(line.Purchase, context.GetBillId, purchasePath))
                .Concat(DebitSettlementValidator.BillStatusIsOpenOrClosed(line, context.GetBillBalance, fullPath))
                .Concat(line.Purchase == null ? Enumerable.Empty<ValidationResult>() : DebitSettlementValidator.ForeignPurchaseLine(line, context.IsForeignPurchase, fullPath));
        }

        /// <summary>
        /// Returns null for a null aggregate instead of throwing.
        /// </summary>
        protected override Guid? GetUidFromAggregate(ISettlePurchaseReturnEvent huxleyAggregate) => huxleyAggregate?.UID;
    }
}
