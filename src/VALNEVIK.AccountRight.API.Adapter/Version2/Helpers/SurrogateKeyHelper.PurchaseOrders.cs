/*
 * Loads one purchase order by UID together with its supplier card and its "Layout" property value
 * in a single query. Because both joins are left joins, an order lacking a card or that property
 * is still returned.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class SurrogateKeyHelper
    {
        /// <summary>
        /// Alias for the joined PurchaseOrderProperty. It pins the Name and ValueInt fields to the
        /// layout row.
        /// </summary>
        private const string AliasPurchaseOrderLayout = "alias_layout";

        /// <summary>
        /// The purchase order of the UID with its status, supplier and layout (its Layout property); null when there is none.
        /// </summary>
        public PurchaseOrderQueryDto GetPurchaseOrderDto(ApiCompanyFile companyFile, Guid uid)
        {
            // An empty UID returns null without opening an adapter.
            if (uid == Guid.Empty)
            {
                return null;
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var factory = new QueryFactory();
                // The Name == "Layout" test sits in the join's ON clause rather than in WHERE, so
                // orders without that property still come back, with a null LayoutValue. Moving it
                // to WHERE would drop those orders. Several "Layout" rows for one order would give
                // several result rows.
                var query = factory.Create()
                    .From(factory.PurchaseOrder
                        .LeftJoin(factory.Card).On(CardFields.RecordId == PurchaseOrderFields.CardId)
                        .LeftJoin(factory.PurchaseOrderProperty.As(AliasPurchaseOrderLayout))
                        .On(PurchaseOrderPropertyFields.PurchaseOrderId.SetObjectAlias(AliasPurchaseOrderLayout) == PurchaseOrderFields.RecordId
                            & PurchaseOrderPropertyFields.Name.SetObjectAlias(AliasPurchaseOrderLayout) == "Layout"))
                    .Select(() => new PurchaseOrderQueryDto
                    {
                        RecordId = PurchaseOrderFields.RecordId.ToValue<int>(),
                        Uid = PurchaseOrderFields.Uid.ToValue<Guid>(),
                        Status = PurchaseOrderFields.Status.ToValue<PurchaseOrderStatus>(),
                        LayoutValue = PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasPurchaseOrderLayout).ToValue<LayoutType?>(),
                        Supplier = new CardLinkDto
                        {
                            UID = CardFields.Uid.ToValue<Guid?>(),
                            RecordId = CardFields.RecordId.ToValue<int>(),
                            Name = CardFields.Name.ToValue<string>(),
                            Name2 = CardFields.Name2.ToValue<string>(),
                            Company = CardFields.CompanyName.ToValue<string>(),
                            IsIndividual = CardFields.IsIndividual.ToValue<bool?>(),
                            DisplayID = CardFields.CardIdentifier.ToValue<string>()
                        }
                    })
                    .Where(PurchaseOrderFields.Uid == uid);

                // Null when no order has the UID; when several rows come back, FirstOrDefault
                // keeps the first.
                return adapter.FetchQuery(query).FirstOrDefault();
            }
        }
    }
}
