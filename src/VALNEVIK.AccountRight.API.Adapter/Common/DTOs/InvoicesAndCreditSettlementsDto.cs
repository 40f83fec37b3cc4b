/*
 * Pairs an invoice's UID and number with an optional credit settlement, whose UID and number may
 * be null.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public class InvoicesAndCreditSettlementsDto
    {
        public Guid InvoiceUID { get; set; }
        public string InvoiceNumber { get; set; }
        public Guid? CreditSettlementUID { get; set; }
        public string CreditSettlementNumber { get; set; }
    }
}
