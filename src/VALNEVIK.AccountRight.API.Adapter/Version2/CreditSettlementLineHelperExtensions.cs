/*
 * Converts a stored settlement line into the contract line type.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Common;
    using Huxley.API.Entities;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using System;
    using System.Linq.Expressions;

    public static class CreditSettlementLineHelperExtensions
    {
        public static CreditSettlementLineType ConvertToCreditSettlementLineType(
            this CreditSettlementLineDto csLine)
        {
            // Lines that reference neither an invoice nor an order stop here.
            if (csLine.InvoiceUID == null && csLine.OrderId == null)
            {
                return CreditSettlementLineType.Unknown;
            }

            // Once either reference is set, only Type decides the result. A line with an
            // InvoiceUID and Type Order becomes OrderSale.
            switch ((HuxleyCreditSettlementLineType)csLine.Type)
            {
                case HuxleyCreditSettlementLineType.Invoice:
                    return CreditSettlementLineType.InvoiceSale;
                case HuxleyCreditSettlementLineType.Order:
                    return CreditSettlementLineType.OrderSale;
                // Deposit lines and unmatched type values get the enum's default value.
                case HuxleyCreditSettlementLineType.Deposit:
                default:
                    return default(CreditSettlementLineType);
            }
        }
    }
}
