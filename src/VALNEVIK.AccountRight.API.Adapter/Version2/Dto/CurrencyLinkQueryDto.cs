/*
 * Flat holder for a currency's record id, optional UID, code and name.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    public class CurrencyLinkQueryDto
    {
        public int RecordId { get; set; }

        public Guid? Uid { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
