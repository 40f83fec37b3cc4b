/*
 * Resolves the card details of business events, and adapts the items lookup to the interface's
 * value type. GetBusinessEventCards joins events to cards, reads flat rows, then groups them by
 * event UID so each event appears once in the dictionary. The explicit interface member delegates
 * to the class's own GetItemsKeysMap and only recasts the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;

    public partial class SurrogateKeyHelper
    {
        /// <summary>
        /// The items of the UIDs, as the callers of the interface read them.
        /// </summary>
        IDictionary<Guid, IItemLookup> ISurrogateKeyHelper.GetItemsKeysMap(ApiCompanyFile cf, params Guid[] guids)
        {
            // Builds a new dictionary with the same keys, casting each value to IItemLookup. The
            // cast throws InvalidCastException while the dictionary is being built if a value does
            // not implement that interface.
            return GetItemsKeysMap(cf, guids).ToDictionary(i => i.Key, i => (IItemLookup)i.Value);
        }

        /// <summary>
        /// A flat row of the event-card join. CardType stays an int? here and becomes the enum only
        /// after the fetch.
        /// </summary>
        private class BusinessEventCardDto
        {
            public Guid EventUid { get; set; }
            public Guid? CardUid { get; set; }
            public int CardRecordId { get; set; }
            public string Name { get; set; }
            public string Name2 { get; set; }
            public string Company { get; set; }
            public bool IsIndividual { get; set; }
            public int? CardType { get; set; }
            public string DisplayID { get; set; }
        }

        /// <summary>
        /// The card of each given business event, by the event's UID; events without a card are left out.
        /// </summary>
        public IDictionary<Guid, CardLinkDto> GetBusinessEventCards(ApiCompanyFile companyFile, Guid[] businessEventUids)
        {
            // Null or empty input returns an empty dictionary without touching the database.
            if (businessEventUids == null || businessEventUids.Length == 0)
            {
                return new Dictionary<Guid, CardLinkDto>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var factory = new QueryFactory();
                // The inner join drops events whose CardId is null or matches no card, so those
                // UIDs are absent from the result; callers must look them up with TryGetValue.
                var query = factory.Create()
                    .From(factory.BusinessEvent.InnerJoin(factory.Card).On(CardFields.RecordId == BusinessEventFields.CardId))
                    .Select(() => new BusinessEventCardDto
                    {
                        EventUid = BusinessEventFields.Uid.ToValue<Guid>(),
                        CardUid = CardFields.Uid.ToValue<Guid?>(),
                        CardRecordId = CardFields.RecordId.ToValue<int>(),
                        Name = CardFields.Name.ToValue<string>(),
                        Name2 = CardFields.Name2.ToValue<string>(),
                        Company = CardFields.CompanyName.ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.ToValue<bool>(),
                        CardType = CardFields.CardType.ToValue<int?>(),
                        DisplayID = CardFields.CardIdentifier.ToValue<string>()
                    })
                    .Where(BusinessEventFields.Uid.In(businessEventUids.Distinct().ToArray()));

                // Grouping prevents ToDictionary from throwing on a repeated event UID; any such
                // duplicates would be collapsed to one entry.
                return adapter.FetchQuery(query)
                    .GroupBy(c => c.EventUid)
                    .ToDictionary(
                        g => g.Key,
                        g =>
                        {
                            var c = g.First();
                            // The raw number is cast to CardType without a range check, so an
                            // undefined value becomes an unnamed enum value rather than an error.
                            return new CardLinkDto
                            {
                                UID = c.CardUid,
                                RecordId = c.CardRecordId,
                                Name = c.Name,
                                Name2 = c.Name2,
                                Company = c.Company,
                                IsIndividual = c.IsIndividual,
                                CardType = c.CardType.HasValue ? (CardType?)(CardType)c.CardType.Value : null,
                                DisplayID = c.DisplayID
                            };
                        });
            }
        }
    }
}
