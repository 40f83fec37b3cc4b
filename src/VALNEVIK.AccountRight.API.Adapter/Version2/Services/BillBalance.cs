/*
 * Balance due on one bill, with its uid, id and optional foreign currency id.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Services
{
    public class BillBalance
    {
        public Guid BillUid { get; set; }
        public int BillId { get; set; }
        public decimal BalanceDue { get; set; }
        public int? ForeignCurrencyId { get; set; }
    }
}
