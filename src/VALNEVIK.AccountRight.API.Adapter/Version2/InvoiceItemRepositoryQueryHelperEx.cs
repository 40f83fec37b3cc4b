/*
 * Builds item-layout invoices whose lines come out in either service or item form. GetEntities
 * first loads inventory transactions grouped by record id into InventoryTransactions, then runs
 * the base query and keeps only invoices whose type is Item. GetAdditionalLinks fills the job,
 * item, location and account lookups, keyed by id. The line builders below read these lookups and
 * the transaction lookup by id, so both must be filled before any line is built.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.Huxley.Utilities;

    /// <summary>
    /// Query helper to get batch invoice lines for
    /// item layout invoices (service and item lines)
    /// </summary>
    internal class InvoiceItemRepositoryQueryHelperEx : InvoiceWithLinesRepositoryQueryHelperEx<InvoiceItem, InvoiceItemLine>
    {
        public InvoiceItemRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
            // Nothing to do on construct
        }

        protected override InvoiceLayoutType? InvoiceType => InvoiceLayoutType.Item;

        // Override the whole base GetEntities becuase we need to do a check after the query
        // If a invoice record contains a mixed of service and item lines, it's place in correct Type(Service or Item)
        protected override IEnumerable<InvoiceItem> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // The adapter is disposed once the transactions are fetched, so it serves only that
            // query and not the base query below.
            using (var adapter = new ApiAdapter(apiCompanyFile))

                // Get inventory transactions
            {
                // Grouping by RecordId lets BuildItemLine find every transaction for one invoice
                // line. The dictionary is replaced on each call.
                InventoryTransactions =
                    adapter.FetchQuery<InventoryTransactionDto>(InventoryTransactionQuery(filterPredicate))
                            .GroupBy(i => i.RecordId).ToDictionary(g => g.Key, g => g.ToList());
            }

            // Invoices are narrowed after loading, so those with another layout type are still
            // read and then dropped. A null type is compared as the enum's default value.
            return base.GetEntities(apiCompanyFile, filterPredicate)
                .Where(i => i.InvoiceType.GetValueOrDefault() == InvoiceType);
        }

        /// <summary>
        /// Each id set is made distinct across all invoices, so each kind of link is fetched with
        /// one lookup instead of one per line.
        /// </summary>
        protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<InvoiceLineQueryDto>> lines)
        {
            // Links (for item lines)
            var jobs = lines.SelectMany(line => line.Value.Where(x => x.JobId.HasValue))
                                .Select(l => l.JobId.GetValueOrDefault()).Distinct().ToArray();
            JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobs);

            var items = lines.SelectMany(line => line.Value.Where(x => x.ItemId.HasValue))
                                .Select(l => l.ItemId.GetValueOrDefault()).Distinct().ToArray();
            ItemLinks = AdapterLinkHelpers.GetItemLinks(adapter, items);

            var locations = lines.SelectMany(line => line.Value.Where(x => x.LocationId.HasValue))
                                 .Select(l => l.LocationId.GetValueOrDefault()).Distinct().ToArray();
            LocationLinks = AdapterLinkHelpers.GetLocationLinks(adapter, locations);

            var accounts = lines.SelectMany(line => line.Value.Where(x => x.AccountId.HasValue))
                                .Select(l => l.AccountId.GetValueOrDefault()).Distinct().ToArray();
            AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter, accounts);
        }

        Dictionary<int, ItemLink> ItemLinks { get; set; }
        Dictionary<int, AccountLink> AccountLinks { get; set; }
        Dictionary<int, List<InventoryTransactionDto>> InventoryTransactions { get; set; }
        Dictionary<int, LocationLink> LocationLinks { get; set; }

        protected override InvoiceItemLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            // The base call fills the shared fields. The branch then adds the fields of the
            // service or item form.
            var line = base.BuildLine(eventLine, isTaxInclusive, isForeign);

            // Service line, otherwise item line
            if (eventLine.Type == 17)
            {
                line = BuildServiceLine(line, eventLine, isTaxInclusive, isForeign);
            }
            else
            {
                // Ensure anything else just reverts to being an item line
                line = BuildItemLine(line, eventLine, isTaxInclusive, isForeign);
            }

            return line;
        }

        private InvoiceItemLine BuildItemLine(InvoiceItemLine line, InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            // These indexers throw KeyNotFoundException when an id has no link. A null id becomes
            // 0, so key 0 must then be present.
            line.Item = ItemLinks[eventLine.ItemId.GetValueOrDefault()];
            line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            line.Location = LocationLinks[eventLine.LocationId.GetValueOrDefault()];
            line.DiscountPercent = eventLine.DiscountPercent.GetValueOrDefault();
            line.ShipQuantity = eventLine.ShipQuantity.GetValueOrDefault();
            line.UnitOfMeasure = eventLine.UnitOfMeasure;
            line.UnitPrice = isTaxInclusive ? eventLine.UnitAmountInclusive.GetValueOrDefault() : eventLine.UnitAmount.GetValueOrDefault();
            // A foreign unit price is set only for foreign-currency invoices and is null
            // otherwise.
            line.UnitPriceForeign = !isForeign ? (decimal?)null : (isTaxInclusive ? eventLine.UnitAmountInclusiveForeign.GetValueOrDefault() : eventLine.UnitAmountForeign.GetValueOrDefault());
            // Zero stays the result when the line has no matching transactions.
            line.CostOfGoodsSold = 0;

            if (!InventoryTransactions.ContainsKey(eventLine.RecordId)) return line;
            var it = InventoryTransactions[eventLine.RecordId];
            decimal totalCost = 0, totalQuantity = 0, sellingUnits = 0;
            foreach (var i in it)
            {
                // Only transactions for this line's item count toward cost. sellingUnits keeps the
                // value from the last matching transaction.
                if (eventLine.ItemId != i.ItemId) continue;
                sellingUnits = i.NumberItemsPerSellingUnit;
                totalCost += (Convert.ToDecimal(i.Quantity) * i.UnitAmount);
                totalQuantity += Convert.ToDecimal(i.Quantity);
            }

            // Cost is the absolute average unit cost, times selling units, times ship quantity.
            // For example, transactions of quantity -2 at 5.00 and -3 at 5.50 give -26.5 / -5 =
            // 5.30. With 1 selling unit and 4 shipped, this rounds to 21.20.
            line.CostOfGoodsSold = totalQuantity == 0
                ? 0
                : RoundingUtility.RoundCurrency((Math.Abs(totalCost / totalQuantity) * sellingUnits) * line.ShipQuantity);

            return line;
        }

        private InvoiceItemLine BuildServiceLine(InvoiceItemLine line, InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            // For service lines the quantity is reported as UnitCount, not ShipQuantity.
            line.UnitCount = eventLine.ShipQuantity;
            line.UnitOfMeasure = eventLine.UnitOfMeasure;
            line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            line.ShipQuantity = 0.000000m; // From ad hoc testing, even set as null or 0 in AO.NET, it's min 1.
            line.DiscountPercent = eventLine.DiscountPercent.GetValueOrDefault();
            line.UnitPrice = isTaxInclusive ? eventLine.UnitAmountInclusive.GetValueOrDefault() : eventLine.UnitAmount.GetValueOrDefault();
            // Unlike the item line, the nullable foreign amounts pass through as they are, so a
            // missing value stays null instead of becoming 0.
            line.UnitPriceForeign = !isForeign ? (decimal?)null : (isTaxInclusive ? eventLine.UnitAmountInclusiveForeign : eventLine.UnitAmountForeign);
            return line;
        }
    }
}
