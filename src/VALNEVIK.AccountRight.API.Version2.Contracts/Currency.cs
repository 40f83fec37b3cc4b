using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A currency of a multi-currency company file; CurrencyRate is its exchange rate to the local currency.
    /// </summary>
    public class Currency : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Code { get; set; }

        public string CurrencyName { get; set; }

        public decimal CurrencyRate { get; set; }
    }
}
