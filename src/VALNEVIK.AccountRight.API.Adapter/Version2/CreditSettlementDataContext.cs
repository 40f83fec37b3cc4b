namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.Utilities;

    /// <summary>
    /// Holds lazy lookups for one CreditSettlement. The UID sets are captured once at construction,
    /// so lines added to apiEntity afterwards are not covered.
    /// </summary>
    public class CreditSettlementDataContext
    {
        /// <summary>
        /// Func to get the invoice ID for an invoice UID.
        /// </summary>
        public Func<Guid, int?> GetInvoiceId { get; private set; }

        /// <summary>
        /// Func to get the Invoice Balance for an Invoice UID.
        /// </summary>
        public Func<Guid, decimal?> GetInvoiceBalance { get; private set; }

        /// <summary>
        /// Func to get a Card DTO By BusinessEvent, expects the unique ID
        /// of the business event.
        /// </summary>
        public Func<Guid, CardLinkDto> GetCardByBusinessEventUid { get; private set; }

        /// <summary>
        /// Func to get a map of BusinessEvent Card links by BusinessEvent Uid
        /// </summary>
        Func<Guid[], IDictionary<Guid, CardLinkDto>> GetBusinessEventCards { get; set; }

        /// <summary>
        /// Func to get a map of invoice balance by invoice id and uid.
        /// </summary>
        Func<Guid[], IEnumerable<Tuple<KeyValuePair<Guid, int>, decimal>>> GetInvoiceBalancesByGuid { get; set; }

        /// <summary>
        /// Func to get whether the linked AR deposits account is set in the file.
        /// </summary>
        public Func<bool> IsDespositsCollectedLinkedAccountSet { get; set; }

        /// <summary>
        /// Func to get whether the sale is foreign. 
        /// </summary>
        public Func<CreditSettlementLine, bool> IsForeignSale { get; set; }

        /// <summary>
        /// Func to get whether the Business Event is foreign or not
        /// </summary>
        public Func<bool> IsForeignBusinessEvent { get; set; }

        /// <summary>
        /// Func to get a Sale Order DTO By Sale Order UID.
        /// </summary>
        public Func<Guid, SaleOrderDto> GetSaleOrderDto { get; private set; }

        /// <summary>
        /// Func to get a map of sale order Links by Sale Order uid
        /// </summary>
        Func<Guid[], IDictionary<Guid, SaleOrderDto>> GetSaleOrderMap { get; set; }

        /// <summary>
        /// Func to get the card ID of the customer.
        /// </summary>
        public Func<int?> GetCardId { get; private set; }

        #region Constructors

        public CreditSettlementDataContext(
            ApiCompanyFile apiCompanyFile,
            ICommandContext commandContext,
            CreditSettlement apiEntity)
        {
            // Invoice UIDs come from invoice-sale lines plus the invoice being credited from, and
            // Union drops duplicates. Lines, CreditFromInvoice and each such line's Sale must be
            // non-null.
            var invoiceUids =
                apiEntity.Lines.Where(
                    line => line.Type == CreditSettlementLineType.InvoiceSale)
                    .Select(line => line.Sale.UID)
                    .Union(new[] { apiEntity.CreditFromInvoice.UID })
                    .ToArray();

            var saleOrderUids =
                apiEntity.Lines.Where(
                    line => line.Type == CreditSettlementLineType.OrderSale)
                    .Select(line => line.Sale.UID)
                    .ToArray();

            // Batched fetches are memoized. Each lookup below always passes the same captured
            // array, so one batch serves every UID instead of a fetch per call.
            GetSaleOrderMap = Extensions.Memoize<Guid[], IDictionary<Guid, SaleOrderDto>>(
                a => commandContext.SurrogateKeyHelper.GetSaleOrderDtos(apiCompanyFile, a));

            GetInvoiceBalancesByGuid = Extensions.Memoize<Guid[], IEnumerable<Tuple<KeyValuePair<Guid, int>, decimal>>>(
                a => commandContext.CustomerPaymentHelper.GetInvoiceBalancesByGuid(apiCompanyFile, a));

            GetBusinessEventCards = Extensions.Memoize<Guid[], IDictionary<Guid, CardLinkDto>>(
                a => commandContext.SurrogateKeyHelper.GetBusinessEventCards(apiCompanyFile, a));

            // SingleOrDefault throws if the batch holds two rows for the same UID. A UID outside
            // invoiceUids yields null.
            GetInvoiceBalance = uid => GetInvoiceBalancesByGuid(invoiceUids)
                .SingleOrDefault(tuple => tuple.Item1.Key == uid)
                ?.Item2;

            GetInvoiceId = uid => GetInvoiceBalancesByGuid(invoiceUids)
                .SingleOrDefault(tuple => tuple.Item1.Key == uid)
                ?.Item1.Value;

            // Only UIDs from order-sale lines can be found; any other UID gives the default.
            GetSaleOrderDto = uid => GetSaleOrderMap(saleOrderUids).GetValueElseDefault(uid);

            // Cards resolve only for UIDs in invoiceUids. Any other UID returns null because
            // TryGetValue leaves card at its default.
            GetCardByBusinessEventUid = uid =>
            {
                GetBusinessEventCards(invoiceUids).TryGetValue(uid, out var card);
                return card;
            };

            // Not memoized, so every call queries the default account setting again.
            IsDespositsCollectedLinkedAccountSet =
                () => commandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.ArDepositTaken)
                    .HasValue;

            // Memoized, and null when the settlement has no customer.
            GetCardId = Extensions.Memoize<int?>(
                () =>
                    apiEntity.Customer.Maybe(
                        c => commandContext.SurrogateKeyHelper.GetCardId(
                            apiCompanyFile,
                            c.UID,
                            c.DisplayID,
                            Huxley.API.Entities.CardType.Customer),
                        default(int?)));

            // These foreign checks are not memoized; each call asks the helper again.
            IsForeignBusinessEvent = (
                () => commandContext.CustomerPaymentHelper.IsForeignBusinessEvent(
                    apiCompanyFile, apiEntity.CreditFromInvoice.UID));

            IsForeignSale = line => commandContext.CustomerPaymentHelper.IsForeignSale(
                apiCompanyFile,
                line.Sale.UID,
                line.Type);
        }

        #endregion
    }
}
