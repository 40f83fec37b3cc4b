/*
 * Converts a fetched settlement line's raw type into the API line type.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public static class DebitSettlementLineHelperExtensions
    {
        public static DebitSettlementLineType ConvertToDebitSettlementLineType(this DebitSettlementLineDto csLine)
        {
            // A line with neither a bill nor an order UID is a debit note before Type is read, so
            // its stored number is ignored.
            if (!csLine.BillUID.HasValue && !csLine.OrderUID.HasValue)
            {
                return DebitSettlementLineType.DebitNote;
            }

            switch ((HuxleyDebitSettlementLineType)csLine.Type)
            {
                case HuxleyDebitSettlementLineType.Bill:
                    return DebitSettlementLineType.Bill;
                case HuxleyDebitSettlementLineType.Order:
                    return DebitSettlementLineType.Order;
                // Any number with no Bill or Order match maps to None.
                default:
                    return DebitSettlementLineType.None;
            }
        }
    }
}
