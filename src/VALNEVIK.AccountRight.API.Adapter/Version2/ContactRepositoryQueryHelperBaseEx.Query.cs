/*
 * Builds the QuerySpec queries that read contacts, which are cards, together with their child
 * rows: the card itself, its addresses, tags, custom list values, custom field values and unpaid
 * business events. Each child query starts from Card and returns the card's RecordId as CardId, so
 * its rows can be grouped back onto their card. Each applies FilterAllowedCardTypes and then ANDs
 * in the caller's predicate, so the predicate that picked the cards also narrows their children. A
 * single card is looked up by parsing its surrogate key as a Guid UID.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class ContactRepositoryQueryHelperBaseEx<T, TDto>
    {
        /// <summary>
        /// Guid.Parse throws a FormatException for a key that is not a Guid, so a malformed key
        /// fails here rather than matching nothing.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<CardEntity>(CardFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The card's own fields, its photo and its balance, as read by ContactsQuery.
        /// </summary>
        protected Expression<Func<TDto>> ContactsExpression()
        {
            // ImageId and CurrentBalance are read as nullable, so a card with no image or balance
            // value projects null. Any query using this projection must bring CardImage and
            // CardBalanceAndHistory into its From clause. LastName and FirstName read Name and
            // Name2, the same pairing MapAggregate writes.
            return () => new TDto
            {
                RecordId = CardFields.RecordId.ToValue<int>(),
                UID = CardFields.Uid.ToValue<Guid>(),
                ImageId = CardImageFields.RecordId.ToValue<int?>(),
                ChangeCtr = CardFields.ChangeCtr.ToValue<byte[]>(),
                CompanyName = CardFields.CompanyName.ToValue<string>(),
                LastName = CardFields.Name.ToValue<string>(),
                FirstName = CardFields.Name2.ToValue<string>(),
                IsIndividual = CardFields.IsIndividual.ToValue<bool>(),
                Type = CardFields.CardType.ToValue<short>(),
                DisplayID = CardFields.CardIdentifier.ToValue<string>(),
                IsActive = CardFields.IsVisible.ToValue<bool>(),
                Notes = CardFields.Notes.ToValue<string>(),
                CurrentBalance = CardBalanceAndHistoryFields.CurrentBalance.ToValue<decimal?>(),
                LastModified = CardFields.LastModified.ToValue<DateTime>()
            };
        }

        private DynamicQuery<AddressDto> ContactAddressesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Both joins are inner joins, so a card with no address rows produces no rows here.
            // AddressIndex carries each row's position in the card-address link.
            var query = factory.Create()
                .From(factory.Card
                    .InnerJoin(factory.CardAddress).On(CardAddressFields.CardRecordId == CardFields.RecordId)
                    .InnerJoin(factory.Address).On(AddressFields.RecordId == CardAddressFields.AddressRecordId))
                .Select(() => new AddressDto
                {
                    CardId = CardFields.RecordId.ToValue<int>(),
                    AddressIndex = CardAddressFields.AddressIndex.ToValue<int>(),
                    Street = AddressFields.Street.ToValue<string>(),
                    City = AddressFields.City.ToValue<string>(),
                    State = AddressFields.State.ToValue<string>(),
                    PostalCode = AddressFields.PostalCode.ToValue<string>(),
                    Country = AddressFields.Country.ToValue<string>(),
                    Phone01 = AddressFields.Phone01.ToValue<string>(),
                    Phone02 = AddressFields.Phone02.ToValue<string>(),
                    Phone03 = AddressFields.Phone03.ToValue<string>(),
                    Fax = AddressFields.Fax.ToValue<string>(),
                    Email = AddressFields.Email.ToValue<string>(),
                    WebAddress = AddressFields.WebAddress.ToValue<string>(),
                    ContactName = AddressFields.ContactName.ToValue<string>(),
                    Salutation = AddressFields.Salutation.ToValue<string>()
                })
                .Where(FilterAllowedCardTypes());
            // The caller's predicate is ANDed with the card-type filter. It can test Card fields
            // because Card is in the From clause.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The card's identifiers (its tags); the tag's text is both label and value.
        /// </summary>
        private DynamicQuery<IdentifierDto> ContactIdentifiersQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // A card with several tags yields one row per tag, each keyed by the same CardId. A
            // card with none yields no row.
            var query = factory.Create()
                .From(factory.Card
                    .InnerJoin(factory.CardTagMapping).On(CardTagMappingFields.CardRecordId == CardFields.RecordId)
                    .InnerJoin(factory.Tag).On(TagFields.RecordId == CardTagMappingFields.TagRecordId))
                .Select(() => new IdentifierDto
                {
                    CardId = CardFields.RecordId.ToValue<int>(),
                    Label = TagFields.Tag.ToValue<string>(),
                    Value = TagFields.Tag.ToValue<string>()
                })
                .Where(FilterAllowedCardTypes());
            query.AndWhere(filterPredicate);
            return query;
        }

        private DynamicQuery<CustomListDto> ContactCustomListQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The chain runs from the card's chosen value to the value row and then to the list
            // that owns it. Each row therefore pairs a value with its list's ListIndex and
            // ListName. A list with no value chosen for the card gives no row.
            var query = factory.Create()
                .From(factory.Card
                    .InnerJoin(factory.CardCustomListValue).On(CardCustomListValueFields.CardRecordId == CardFields.RecordId)
                    .InnerJoin(factory.CustomListValue).On(CustomListValueFields.RecordId == CardCustomListValueFields.CustomListValueId)
                    .InnerJoin(factory.CustomList).On(CustomListFields.RecordId == CustomListValueFields.CustomListRecordId))
                .Select(() => new CustomListDto
                {
                    CardId = CardFields.RecordId.ToValue<int>(),
                    Value = CustomListValueFields.Value.ToValue<string>(),
                    ListIndex = CustomListFields.ListIndex.ToValue<int>(),
                    ListName = CustomListFields.ListName.ToValue<string>()
                })
                .Where(FilterAllowedCardTypes());
            query.AndWhere(filterPredicate);
            return query;
        }

        private DynamicQuery<CustomFieldDto> ContactCustomFieldQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Custom field values sit directly on the card's link table, so no further lookup is
            // needed. FieldIndex says which custom field each value fills.
            var query = factory.Create()
                .From(factory.Card
                    .InnerJoin(factory.CardCustomFieldValue).On(CardCustomFieldValueFields.CardRecordId == CardFields.RecordId))
                .Select(() => new CustomFieldDto
                {
                    CardId = CardFields.RecordId.ToValue<int>(),
                    Value = CardCustomFieldValueFields.Value.ToValue<string>(),
                    FieldIndex = CardCustomFieldValueFields.FieldIndex.ToValue<int>()
                })
                .Where(FilterAllowedCardTypes());
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// What a sale or purchase still owes, worked out as the invoice and bill queries work it out.
        /// </summary>
        protected static readonly EntityField2 BalanceDue = new EntityField2("BalanceDue", new DbFunctionCall("({0} + {1}) - ({2} - {3})",
            BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount));

        /// <summary>
        /// The filtered cards' business events of the type that still have a balance due, joined to the terms that give
        /// their due date.
        /// </summary>
        protected DynamicQuery<TEvent> UnpaidEventsQuery<TEvent>(IPredicate filterPredicate, BusinessEventOfType type, Expression<Func<TEvent>> projection)
        {
            var factory = new QueryFactory();
            // The Term join is a left join, so an event with no TermsId still appears, with null
            // term fields. BalanceDue != 0 keeps events owing a positive or a negative amount. For
            // example, amount 100, tax 10, applied 40 and allocated 0 give (100 + 10) - (40 - 0) =
            // 70, so the event is kept. With applied at 110 the result is 0 and the event drops
            // out.
            var query = factory.Create()
                .From(factory.Card
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventFields.CardId == CardFields.RecordId)
                    .LeftJoin(factory.Term).On(BusinessEventFields.TermsId == TermFields.RecordId))
                .Select(projection)
                .Where(FilterAllowedCardTypes())
                .AndWhere(BusinessEventFields.Type == (int)type)
                .AndWhere(BalanceDue != 0);
            // The caller's filter is ANDed after the type and balance conditions, so it can only
            // narrow the result further.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
