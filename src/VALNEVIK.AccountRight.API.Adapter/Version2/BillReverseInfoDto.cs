/*
 * Holds one fetched row: the bill UID, an optional reversing bill UID and the change counter
 * bytes.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BillReverseInfoDto
    {
        public Guid BillUid { get; set; }
        public Guid? ReversingBillUid { get; set; }
        public byte[] ChangeCtr { get; set; }
    }
}
