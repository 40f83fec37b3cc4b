/*
 * Bundles the surrogate-key lookups needed when mapping a customer payment, each bound to one
 * company file and command context. The constructor wraps calls on the context's
 * SurrogateKeyHelper in delegates, passes the company file into every call, and runs each delegate
 * through Memoize. Callers then use these properties, not the helper directly, to turn UIDs,
 * currency codes or the payment's customer into internal integer ids and currency records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

using VALNEVIK.AccountRight.API.Adapter;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

using v1 = VALNEVIK.AccountRight.API.Version1.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2 {
    /// <summary>
    /// Every property has a private setter and is assigned only in the constructor, so the set of
    /// lookups stays fixed for each instance.
    /// </summary>
    internal class CustomerPaymentDataContext {
        public Func<Guid[], IDictionary<Guid, int>> GetBusinessEventIds { get; private set; }
        public Func<Guid[], IDictionary<Guid, int>> GetSaleOrderIds { get; private set; }
        public Func<Guid, int?> GetAccountId { get; private set; }
        public Func<Guid, CurrencyDto> GetCurrencyByUid { get; private set; }
        public Func<string, CurrencyDto> GetCurrencyByCode { get; private set; }
        public Func<int?> GetCardId { get; private set; }
        /// <summary>
        /// Each value pairs an integer id with an optional second integer, taken from the helper
        /// method whose name ends in ForeignCurrencyId.
        /// </summary>
        public Func<Guid[], IDictionary<Guid, Tuple<int, int?>>> GetBusinessEventIdsWithForeignCurrency { get; private set; }
        public Func<Guid[], IDictionary<Guid, Tuple<int, int?>>> GetSaleOrderIdsWithForeignCurrency { get; private set; }

        public CustomerPaymentDataContext(ApiCompanyFile cf, ICommandContext commandContext, CustomerPayment entity) {

            GetBusinessEventIds = new Func<Guid[], IDictionary<Guid, int>>(
                uids => commandContext.SurrogateKeyHelper.GetBusinessEventIds(cf, uids)).Memoize();
            GetSaleOrderIds = new Func<Guid[], IDictionary<Guid, int>>(
                uids => commandContext.SurrogateKeyHelper.GetSaleOrderIds(cf, uids)).Memoize();
            // Takes no argument because the customer comes from the captured payment entity and is
            // looked up by its UID and DisplayID as a Customer card; null is passed to Maybe as
            // the fallback result.
            GetCardId = new Func<int?>(() => entity.Customer.Maybe(
                c => commandContext.SurrogateKeyHelper.GetCardId(
                    cf, c.UID, c.DisplayID, Huxley.API.Entities.CardType.Customer), default(int?))).Memoize();
            GetAccountId = new Func<Guid, int?>(
                uid => commandContext.SurrogateKeyHelper.GetAccountId(cf, uid)).Memoize();
            GetCurrencyByUid = new Func<Guid, CurrencyDto>(
                uid => commandContext.SurrogateKeyHelper.GetCurrencyByUid(cf, uid)).Memoize();
            GetCurrencyByCode = new Func<string, CurrencyDto>(
                code => commandContext.SurrogateKeyHelper.GetCurrencyByCode(cf, code)).Memoize();

            GetBusinessEventIdsWithForeignCurrency = new Func<Guid[], IDictionary<Guid, Tuple<int, int?>>>(
                uids => commandContext.SurrogateKeyHelper.GetBusinessEventIdsWithForeignCurrencyId(cf, uids)).Memoize();
            GetSaleOrderIdsWithForeignCurrency = new Func<Guid[], IDictionary<Guid, Tuple<int, int?>>>(
                uids => commandContext.SurrogateKeyHelper.GetSaleOrderIdsWithForeignCurrencyId(cf, uids)).Memoize();
        }
    }
}
