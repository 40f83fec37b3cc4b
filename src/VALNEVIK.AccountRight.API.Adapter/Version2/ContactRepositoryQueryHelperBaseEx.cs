/*
 * Translates OData contact property paths into card table columns and joins, and loads contacts
 * from a company file into API contact objects of type T. The static constructor fills the shared
 * ODataQueryHelper<T>.PropertyMapCache, so filters and sorts on contact properties become card
 * column predicates, and custom list and field entries bring their own aliased inner joins.
 * GetEntities runs the main contacts query first, then four child queries for addresses,
 * identifiers, custom lists and custom fields, groups each by card id, and joins them in memory.
 * Subclasses supply FilterAllowedCardTypes and may add select fields, joins and per-entity mapping
 * through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class ContactRepositoryQueryHelperBaseEx<T, TDto> : QueryHelperEx<T> where T : Contact, new() where TDto : ContactDto, new()
    {
        /// <summary>
        /// Runs once for each closed (T, TDto) pair, before the type is first used, and overwrites
        /// PropertyMapCache entries keyed by the full OData path, so registering the same path
        /// again replaces the earlier entry.
        /// </summary>
        static ContactRepositoryQueryHelperBaseEx()
        {
            var propertyMap = ODataQueryHelper<T>.PropertyMapCache;

            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.UID)] = new PropertyMapEntry(CardFields.Uid, false, false);
            // OData sends Type as a string, so the converter parses it to ContactType and then
            // maps it to a card type, which lets the filter compare against the CardType column.
            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.Type)] = new PropertyMapEntry(CardFields.CardType,
                o => ((ContactType)Converters.StringToEnum<ContactType>()(o)).GetCardType());
            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier, false, false);
            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.CompanyName)] = new PropertyMapEntry(CardFields.CompanyName, false, false);
            // LastName is stored in the Name column and FirstName in Name2.
            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.LastName)] = new PropertyMapEntry(CardFields.Name, false, false);
            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.FirstName)] = new PropertyMapEntry(CardFields.Name2, false, false);
            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.IsIndividual)] = new PropertyMapEntry(CardFields.IsIndividual, false, false);
            // This entry supplies its own left join on CardId = RecordId, so filtering or sorting
            // by CurrentBalance brings the balance table into the query.
            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.CurrentBalance)] = new PropertyMapEntry(CardBalanceAndHistoryFields.CurrentBalance,
                (factory, query) => query
                    .LeftJoin(factory.CardBalanceAndHistory)
                    .On(CardBalanceAndHistoryFields.CardId == CardFields.RecordId));

            // Indexes here are 1-based; both helpers subtract one to match the 0-based ListIndex
            // and FieldIndex stored in the database, so CustomList2 filters on ListIndex == 1.
            CustomListOData(i => i.CustomList1.Value, 1);
            CustomListOData(i => i.CustomList2.Value, 2);
            CustomListOData(i => i.CustomList3.Value, 3);
            CustomFieldOData(i => i.CustomField1.Value, 1);
            CustomFieldOData(i => i.CustomField2.Value, 2);
            CustomFieldOData(i => i.CustomField3.Value, 3);

            propertyMap[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.LastModified)] = new PropertyMapEntry(CardFields.LastModified, false, false);
        }

        /// <summary>
        /// Each index gets its own alias (ICFV1 to ICFV3), so several custom fields can be filtered
        /// in one query without their joins clashing. The join is inner, so once this property is
        /// used, cards with no stored value at that index drop out of the results.
        /// </summary>
        private static void CustomFieldOData<TProp>(Expression<Func<T, TProp>> memberExpression, int index)
        {
            var aliasCardCustomFieldValue = string.Format("ICFV{0}", index);

            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(memberExpression)] =
                new PropertyMapEntry(CardCustomFieldValueFields.Value.SetObjectAlias(aliasCardCustomFieldValue),
                    (factory, query) => query
                        .InnerJoin(factory.CardCustomFieldValue.As(aliasCardCustomFieldValue))
                        .On(new PredicateExpression(CardFields.RecordId == CardCustomFieldValueFields.CardRecordId.SetObjectAlias(aliasCardCustomFieldValue))
                            .AddWithAnd(CardCustomFieldValueFields.FieldIndex.SetObjectAlias(aliasCardCustomFieldValue) == (index - 1))));
        }

        /// <summary>
        /// Joins from the card through the card-to-value link and the value to the list that owns
        /// it, and picks the list by position. For example, index 3 gives aliases CCLV3, CLV3 and
        /// CL3 and the condition ListIndex == 2. All three joins are inner, so cards with no value
        /// in that list are excluded.
        /// </summary>
        private static void CustomListOData<TProp>(Expression<Func<T, TProp>> memberExpression, int index)
        {
            var aliasCustomListValue = string.Format("CLV{0}", index);
            var aliasCustomList = string.Format("CL{0}", index);
            var aliasCardCustomListValue = string.Format("CCLV{0}", index);

            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(memberExpression)] =
                new PropertyMapEntry(CustomListValueFields.Value.SetObjectAlias(aliasCustomListValue),
                    (factory, query) => query
                        .InnerJoin(factory.CardCustomListValue.As(aliasCardCustomListValue))
                        .On(CardFields.RecordId == CardCustomListValueFields.CardRecordId.SetObjectAlias(aliasCardCustomListValue))
                        .InnerJoin(factory.CustomListValue.As(aliasCustomListValue))
                        .On(CustomListValueFields.RecordId.SetObjectAlias(aliasCustomListValue) == CardCustomListValueFields.CustomListValueId.SetObjectAlias(aliasCardCustomListValue))
                        .InnerJoin(factory.CustomList.As(aliasCustomList))
                        .On(new PredicateExpression(CustomListValueFields.CustomListRecordId.SetObjectAlias(aliasCustomListValue) == CustomListFields.RecordId.SetObjectAlias(aliasCustomList))
                            .AddWithAnd(CustomListFields.ListIndex.SetObjectAlias(aliasCustomList) == (index - 1))));
        }

        protected ContactRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Matches on Uid. When the request scopes call for it, the card type must also be one
        /// mapped from those scopes, so an id that belongs to a contact of another type is not
        /// found.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            var scopes = ApiRequestContext.ScopesList;

            IPredicate predicate = CardFields.Uid == id;

            return ContactCommonUtils.ShouldFilterByContactType(scopes)
                ? CardFields.CardType.In(ContactCommonUtils.MapScopesToCardTypes(scopes)).And(predicate)
                : predicate;
        }

        /// <summary>
        /// Empty hook, called for each contact after its common fields are set, so overrides can
        /// add type-specific values from the DTO and the compliance region.
        /// </summary>
        protected virtual void MapEntity(T entity, TDto x, VALNEVIK.Huxley.API.Configuration.ComplianceRegion region)
        {
            return;
        }

        /// <summary>
        /// With a null filterPredicate this is a list request, and child rows are later bounded by
        /// the record id range of the fetched page. With a predicate, that same predicate limits
        /// both the main and child queries.
        /// </summary>
        protected override IEnumerable<T> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            //Executes the query in the database
            List<TDto> contactDtos;
            Dictionary<int, List<AddressDto>> contactsAddresses;
            Dictionary<int, List<IdentifierDto>> contactsIdentifiers;
            Dictionary<int, List<CustomListDto>> contactsCustomLists;
            Dictionary<int, List<CustomFieldDto>> contactsCustomFields;
            IEnumerable<T> contacts;

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // The main query is materialized first because its record ids are needed to bound
                // the child queries below.
                contactDtos = adapter.FetchQuery(ContactsQuery(filterPredicate)).ToList();

                // Applies only to list requests whose paging is done in the query. The total count
                // uses the same allowed-type and OData predicate but no paging, so it reflects
                // every matching contact rather than only the current page.
                if (filterPredicate == null //make sure for single record requests we are not running base query
                    && Options != null
                    && Options.PagingAppliedDirectly)
                {
                    var predicate = this.ODataPredicate != null
                                        ? FilterAllowedCardTypes().And(ODataPredicate)
                                        : FilterAllowedCardTypes();
                    //calculate the total count BEFORE the paging happens
                    this.CalculateInlineCountBeforePaging((int)adapter.GetScalar(CardFields.RecordId,null, AggregateFunction.Count,predicate));
                    // ContactsQuery sorts by RecordId ascending, so the page is a run of ids. For
                    // example, a page holding ids 40 to 59 limits the child queries to cards 40
                    // through 59, and rows for cards outside the page are never looked up.
                    if (contactDtos.Count > 0)
                    {
                        filterPredicate = new FieldBetweenPredicate(CardFields.RecordId, null,
                            contactDtos.Min(x => x.RecordId),
                            contactDtos.Max(x => x.RecordId));
                    }
                }

                // Each dictionary is keyed by CardId, and a card with no child rows has no key at
                // all.
                contactsAddresses = adapter.FetchQuery(ContactAddressesQuery(filterPredicate)).GroupBy(x => x.CardId).ToDictionary(x => x.Key, x => x.ToList());
                contactsIdentifiers = adapter.FetchQuery(ContactIdentifiersQuery(filterPredicate)).GroupBy(x => x.CardId).ToDictionary(x => x.Key, x => x.ToList());
                contactsCustomLists = adapter.FetchQuery(ContactCustomListQuery(filterPredicate)).GroupBy(x => x.CardId).ToDictionary(x => x.Key, x => x.ToList());
                contactsCustomFields = adapter.FetchQuery(ContactCustomFieldQuery(filterPredicate)).GroupBy(x => x.CardId).ToDictionary(x => x.Key, x => x.ToList());
            }

            // Custom field definitions are loaded once per call and used only to label the custom
            // field values.
            var apiService = apiCompanyFile.CreateService<Huxley.API.Services.Entities.ICustomFieldService>();
            var customFields = apiService.GetAllItems().ToList();
            var region = apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion;

            // The Select is deferred: mapping runs only when the caller enumerates, and again on
            // each enumeration, building new T objects each time. It uses only the in-memory
            // results, so the disposed adapter is not needed.
            contacts = contactDtos
                .Select(x =>
                {
                    var cL = contactsCustomLists.GetValueElseDefault(x.RecordId);
                    var cF = contactsCustomFields.GetValueElseDefault(x.RecordId);
                    var contact = new T
                    {
                        UID = x.UID,
                        RowVersion = x.ChangeCtr.ToLong(),
                        CompanyName = x.CompanyName ?? string.Empty,
                        LastName = x.LastName ?? string.Empty,
                        FirstName = x.FirstName ?? string.Empty,
                        Type = ((Huxley.API.Entities.CardType)x.Type).GetContactType(),
                        IsIndividual = x.IsIndividual,
                        DisplayID = x.DisplayID ?? string.Empty,
                        IsActive = x.IsActive,
                        Notes = x.Notes,
                        CurrentBalance = x.CurrentBalance.GetValueOrDefault(),
                        HasPhoto = x.ImageId != null,
                        Addresses = BuildAddresses(contactsAddresses.GetValueElseDefault(x.RecordId)),
                        Identifiers = BuildIdentifiers(contactsIdentifiers.GetValueElseDefault(x.RecordId)),
                        CustomList1 = BuildCustomList(cL, 0),
                        CustomList2 = BuildCustomList(cL, 1),
                        CustomList3 = BuildCustomList(cL, 2),
                        CustomField1 = BuildCustomField(cF, 0, customFields, x.Type),
                        CustomField2 = BuildCustomField(cF, 1, customFields, x.Type),
                        CustomField3 = BuildCustomField(cF, 2, customFields, x.Type),
                        LastModified = x.LastModified
                    };

                    // Runs after the initializer, so overrides can read or replace any common
                    // field.
                    this.MapEntity(contact, x, region);

                    return contact;
                });

            return contacts;
        }


        /// <summary>
        /// Used both in the main query's Where and in the count predicate, which keeps the page and
        /// the total in agreement.
        /// </summary>
        protected abstract IPredicate FilterAllowedCardTypes();

        /// <summary>
        /// Maps the four card types that have their own custom fields; any other value yields None.
        /// </summary>
        protected static Huxley.API.Entities.CustomFieldType GetCustomFieldType(CardType huxleyCardType)
        {
            switch (huxleyCardType)
            {
                case CardType.Customer:
                    return Huxley.API.Entities.CustomFieldType.Customer;
                case CardType.Employee:
                    return Huxley.API.Entities.CustomFieldType.Employee;
                case CardType.Personal:
                    return Huxley.API.Entities.CustomFieldType.Personal;
                case CardType.Supplier:
                    return Huxley.API.Entities.CustomFieldType.Supplier;
                default:
                    return Huxley.API.Entities.CustomFieldType.None;
            }
        }

        /// <summary>
        /// fieldIndex is 0-based. For a customer card, CustomField2 uses index 1 and takes its
        /// label from the definition with FieldIndex 1 and Type Customer. SingleOrDefault throws if
        /// a card has two values at one index, and Single throws unless exactly one definition
        /// matches. The result is null when no value exists at that index.
        /// </summary>
        private static Identifier BuildCustomField(List<CustomFieldDto> contactCustomFields, int fieldIndex, IEnumerable<Huxley.API.Entities.ICustomField> customFields, int cardType)
        {
            var customField = contactCustomFields.Maybe(a => a.SingleOrDefault(l => l.FieldIndex == fieldIndex));
            if (customField == null)
            {
                return null;
            }

            return new Identifier()
            {
                Label = customFields.Single(c => c.FieldIndex == fieldIndex && c.Type == GetCustomFieldType((CardType)cardType)).Name,
                Value = customField.Value
            };
        }

        /// <summary>
        /// The label comes from the list row itself, so no definition lookup is needed. It returns
        /// null when the card has no value in the list at listIndex.
        /// </summary>
        private static Identifier BuildCustomList(List<CustomListDto> customListDtos, int listIndex)
        {
            var customList = customListDtos.Maybe(a => a.SingleOrDefault(l => l.ListIndex == listIndex));

            if (customList == null)
            {
                return null;
            }
            return new Identifier()
            {
                Label = customList.ListName,
                Value = customList.Value
            };
        }

        /// <summary>
        /// Null input gives null, not an empty list. Concat with an empty sequence leaves the
        /// contents unchanged, and addresses are returned sorted by their location index.
        /// </summary>
        private static List<Address> BuildAddresses(IEnumerable<AddressDto> addressDtos)
        {
            if (addressDtos == null)
            {
                return null;
            }

            return addressDtos.Concat(Enumerable.Empty<AddressDto>())
                .Select(a => new Address()
                {
                    Location = a.AddressIndex,
                    Street = a.Street,
                    City = a.City,
                    State = a.State,
                    PostCode = a.PostalCode,
                    Country = a.Country,
                    Phone1 = a.Phone01,
                    Phone2 = a.Phone02,
                    Phone3 = a.Phone03,
                    Fax = a.Fax,
                    Email = a.Email,
                    Website = a.WebAddress,
                    ContactName = a.ContactName,
                    Salutation = a.Salutation
                })
                .OrderBy(a => a.Location)
                .ToList();
        }

        private static List<Identifier> BuildIdentifiers(IEnumerable<IdentifierDto> identifierDtos)
        {
            if (identifierDtos == null)
            {
                return null;
            }

            // Identifiers keep the order in which the query returned them.
            return identifierDtos.Concat(Enumerable.Empty<IdentifierDto>())
                            .Select(a => new Identifier() { Label = a.Label, Value = a.Value }).ToList();
        }
        /// <summary>
        /// Overridable to facilitate more view select fields
        /// </summary>
        protected virtual Expression<Func<TDto>> CombinedExpression()
        {
            // The default projection is only the common contact fields.
            return ContactsExpression();
        }

        /// <summary>
        /// Overridable to facilitate more view joins
        /// </summary>
        /// <returns>IJoinOperand</returns>
        protected virtual IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // By default it returns the join unchanged.
            return currentJoinOperand;
        }

        /// <summary>
        /// Starts from Card and left joins CardImage, which supplies ImageId for HasPhoto, and the
        /// balance table. It then adds subclass joins and the joins that property map entries need
        /// for the current OData options, and restricts the query to allowed card types.
        /// </summary>
        private DynamicQuery<TDto> ContactsQuery(IPredicate filterPredicate)
        {
            QueryFactory factory;
            factory = new QueryFactory();

            DynamicQuery<TDto> contactsQuery =
                factory.Create()
                    .From(factory.Card
                        .LeftJoin(factory.CardImage).On(CardImageFields.CardId == CardFields.RecordId)
                        .LeftJoin(factory.CardBalanceAndHistory).On(CardBalanceAndHistoryFields.CardId == CardFields.RecordId)
                        .Call(it => CombinedExpressionRelatedJoins(factory, it))
                        .Call(it => AppendODataRelatedJoins(factory, it))
                    )
                    .Select(CombinedExpression())
                    .Where(FilterAllowedCardTypes());

            contactsQuery.AndWhere(filterPredicate);
            // ApplyODataPaging receives a RecordId ascending sort, which the paging branch in
            // GetEntities relies on to bound the child queries by the page's min and max id.
            contactsQuery = ApplyODataPaging(AppendODataRelatedWhereFilter(contactsQuery), new SortClause(CardFields.RecordId, null, SortOperator.Ascending));
            return contactsQuery;
        }


    }
}
