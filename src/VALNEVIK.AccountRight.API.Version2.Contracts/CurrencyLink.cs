/*
 * Points at a currency by UID, code, name and record id, for other contracts to carry.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class CurrencyLink
    {
        public Guid UID { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int RecordId { get; set; }
    }
}
