/*
 * Reads item price matrices for the API. GetEntities fetches flat rows under the given filter,
 * each carrying item details with one price, quantity and level. It groups the rows by item UID
 * and builds one ItemPriceMatrix per item, with selling prices grouped by quantity. The static
 * constructor registers OData paths so that filters on UID, Item.UID and Item.Number reach item
 * table fields, and GetSingleEntityPredicate selects one item by UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class ItemPriceMatrixRepositoryQueryHelperEx : QueryHelperEx<ItemPriceMatrix>
    {
        /// <summary>
        /// Maps level index 1 to A through index 6 to F, the reverse of the command helper's
        /// LevelMapping.
        /// </summary>
        private static string Letters = "ABCDEF";

        public ItemPriceMatrixRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        static ItemPriceMatrixRepositoryQueryHelperEx()
        {
            // UID and Item.UID resolve to the same item Uid field, because each matrix is
            // identified by its item.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] =
                new PropertyMapEntry(ItemFields.Uid, false, false);

            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Item.UID)] =
                new PropertyMapEntry(ItemFields.Uid, false, false);

            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.Item.Number)] =
                new PropertyMapEntry(ItemFields.ItemNumber, false, false);
        }

        protected override IEnumerable<ItemPriceMatrix> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            List<ItemPriceMatrixDto> itemPriceMatricies;
            // The adapter is disposed once the rows are fetched; all grouping below works on the
            // in-memory list.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                itemPriceMatricies =
                    adapter.FetchQuery<ItemPriceMatrixDto>(ItemPriceMatricesQuery(filterPredicate));
            }

            var apiPriceMatricies = new List<ItemPriceMatrix>();

            var joinedDataWithItems = itemPriceMatricies
                .GroupBy(ipm => ipm.UID)
                .Select((itemGroup) => new {itemGroup, item = itemGroup.First()});

            foreach (var data in joinedDataWithItems)
            {
                try
                {
                    // RowVersion combines every row's counter for the item and is the value the
                    // command helper recomputes before saving. Each quantity keeps at most six
                    // rows, and level index 3 gives Substring(2, 1), which yields LevelC.
                    apiPriceMatricies.Add(new ItemPriceMatrix
                    {
                        UID = data.item.UID,
                        RowVersion = data.itemGroup.Select(ig => ig.ChangeCtr).CreateAggregateRowVersion(),
                        Item = new ItemLink
                        {
                            UID = data.item.UID,
                            Number = data.item.Number,
                            Name = data.item.Name
                        },
                        SellingPrices = data.itemGroup.GroupBy(p => new {p.Quantity}).Select(priceGroup =>
                                new SellingPrice
                                {
                                    QuantityOver = priceGroup.Key.Quantity,
                                    Levels = priceGroup.Take(6).ToDictionary(
                                        r => "Level" + Letters.Substring(r.PriceLevelIndex - 1, 1),
                                        r => r.PriceForQuantity)
                                })
                            .ToList()
                    });
                }
                catch (Exception e)
                {
                    // A level index outside 1 to 6, or a level repeated within one quantity,
                    // throws while the matrix is built; the error is wrapped with the item's
                    // number and UID.
                    throw new InvalidOperationException(
                        $"An error occurred reading the price matrix for item '{data.item.Number}' ({data.item.UID})", e);
                }
            }

            return apiPriceMatricies;
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return ItemFields.Uid == id;
        }
    }

    /// <summary>
    /// One fetched row: item identity and change counter, plus a single price for a quantity at a
    /// price level index.
    /// </summary>
    internal class ItemPriceMatrixDto
    {
        public int LineId { get; set; }
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public decimal PriceForQuantity { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public float Quantity { get; set; }
        public int PriceLevelIndex { get; set; }
    }
}
