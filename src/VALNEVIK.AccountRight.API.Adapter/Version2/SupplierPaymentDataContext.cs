/*
 * Wraps the key and currency lookups needed for a supplier payment so later code resolves API
 * identifiers by passing only the keys. The constructor builds every lookup up front as an
 * Extensions.Memoize wrapper around a call on the command context's SurrogateKeyHelper or
 * SupplierPaymentHelper. No lookup runs until its delegate is invoked.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using SupplierPayment = VALNEVIK.AccountRight.API.Version2.Contracts.SupplierPayment;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    internal class SupplierPaymentDataContext
    {
        private Func<Guid[], IDictionary<Guid, Int32>> GetBusinessEventIds { get; set; }
        private Func<Guid[], IDictionary<Guid, Int32>> GetOrderIds { get; set; }
        public Func<Guid, int?> GetAccountId { get; private set; }
        public Func<Guid, CurrencyDto> GetCurrencyByUid { get; private set; }
        public Func<string, CurrencyDto> GetCurrencyByCode { get; private set; }
        private Func<int?> GetCardId { get; set; }
        /// <summary>
        /// Maps each UID to a pair whose second, nullable element comes from the helper's
        /// ...WithForeignCurrencyId call.
        /// </summary>
        public Func<Guid[], IDictionary<Guid, Tuple<Int32, Int32?>>> GetBusinessEventIdsWithForeignCurrency { get; private set; }
        public Func<Guid[], IDictionary<Guid, Tuple<Int32, Int32?>>> GetOrderIdsWithForeignCurrency { get; private set; }

        /// <summary>
        /// Returns UID and string pairs for the given payment line UIDs, as produced by
        /// SupplierPaymentHelper.GetPaymentLinesSuppliersUIDs.
        /// </summary>
        public Func<Guid[], Tuple<Guid, string>[]> GetPaymentLinesSupplierUIDs { get; private set; }

        /// <summary>
        /// Every delegate closes over cf and commandContext, so it stays bound to that company file
        /// for the life of this object.
        /// </summary>
        public SupplierPaymentDataContext(ApiCompanyFile cf, ICommandContext commandContext, SupplierPayment entity)
        {
            this.GetBusinessEventIds = Extensions.Memoize((Guid[] a) => commandContext.SurrogateKeyHelper.GetBusinessEventIds(cf, a));
            this.GetOrderIds = Extensions.Memoize((Guid[] a) => commandContext.SurrogateKeyHelper.GetPurchaseOrderIds(cf, a));
            // Takes no argument because the supplier is read from the entity given to the
            // constructor. Its UID and DisplayID are both handed to the card lookup, with the card
            // type fixed to Supplier.
            this.GetCardId = Extensions.Memoize(() => entity.Supplier.Maybe(c => commandContext.SurrogateKeyHelper.GetCardId(cf, c.UID, c.DisplayID, CardType.Supplier)));
            this.GetAccountId = Extensions.Memoize((Guid a) => commandContext.SurrogateKeyHelper.GetAccountId(cf, a));
            this.GetCurrencyByUid = Extensions.Memoize((Guid a) => commandContext.SurrogateKeyHelper.GetCurrencyByUid(cf, a));
            this.GetCurrencyByCode = Extensions.Memoize((string a) => commandContext.SurrogateKeyHelper.GetCurrencyByCode(cf, a));
            this.GetBusinessEventIdsWithForeignCurrency = Extensions.Memoize((Guid[] a) => commandContext.SurrogateKeyHelper.GetBusinessEventIdsWithForeignCurrencyId(cf, a));
            this.GetOrderIdsWithForeignCurrency = Extensions.Memoize((Guid[] a) => commandContext.SurrogateKeyHelper.GetPurchaseOrderIdsWithForeignCurrencyId(cf, a));

            this.GetPaymentLinesSupplierUIDs = Extensions.Memoize((Guid[] a) => commandContext.SupplierPaymentHelper.GetPaymentLinesSuppliersUIDs(cf, a));
        }
    }
}
