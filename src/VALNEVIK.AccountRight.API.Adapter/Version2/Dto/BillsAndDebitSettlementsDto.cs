/*
 * Pairs a bill's UID and number with an optional debit settlement, whose UID may be null.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    public class BillsAndDebitSettlementsDto
    {
        public Guid BillUID { get; set; }

		public string BillNumber { get; set; }

        public Guid? DebitSettlementUID { get; set; }

		public string DebitSettlementNumber { get; set; }
    }
}
