/*
 * Reads contact cards for the API. It builds an LLBLGen query over cards of the customer,
 * employee, personal and supplier types, with a fixed column list and prefetch paths for tax
 * codes, custom fields, balances, tags, custom lists and addresses. Each fetched CardEntity is
 * then turned into the API contact type, reversing the name layout the write path uses. A single
 * item is selected by its entered card identifier, while the mapped Id is the numeric record id.
 * The card-type filter and the column list are virtual, so a derived helper can change them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;

using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;


namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;

    /// <summary>
    /// The new() constraint is needed because the mapper builds TApiEntity with an object
    /// initializer.
    /// </summary>
    internal class ContactRepositoryQueryHelper<TApiEntity> : QueryHelperBase<CardEntity, TApiEntity>
        where TApiEntity : Contact, IEntity<string>, new()
    {
        public ContactRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// The filter admits exactly the four card types that GetContactType maps to a specific
        /// contact type.
        /// </summary>
        public virtual IPredicate IsExpectedCardType()
        {
            return CardFields.CardType.In(
                    CardType.Customer,
                    CardType.Employee,
                    CardType.Personal,
                    CardType.Supplier);
        }

        /// <summary>
        /// Only these card columns are fetched, and the array is rebuilt on each access. Any
        /// CardEntity field newly read in the mapper has to be added here, or it will not be loaded
        /// from the database.
        /// </summary>
        protected virtual IEntityFieldCore[] ContactFields
        {
            get
            {
                return new[]
                {
                   CardFields.RecordId,
                   CardFields.CompanyName,
                   CardFields.Name,
                   CardFields.Name2,
                   CardFields.CardIdentifier,
                   CardFields.IsIndividual,
                   CardFields.Notes,
                   CardFields.IsVisible,
                   CardFields.ChangeCtr,
                   CardFields.CardType
               };
            }
        }

        /// <summary>
        /// Any card type outside the four cases falls back to ContactType.All. With the default
        /// filter, that happens only if the query's card types are widened.
        /// </summary>
        private static ContactType GetContactType(CardType cardType)
        {
            switch (cardType)
            {
                case CardType.Customer:
                    return ContactType.Customer;
                case CardType.Employee:
                    return ContactType.Employee;
                case CardType.Personal:
                    return ContactType.PersonalContact;
                case CardType.Supplier:
                    return ContactType.Supplier;
                default:
                    return ContactType.All;
            }
        }

        /// <summary>
        /// RowVersion comes from the ChangeCtr bytes. Id is the record id written in invariant
        /// culture, so 42 becomes "42". CoLastName takes Name for individuals and CompanyName
        /// otherwise. When balance rows are present, Single requires exactly one of them; a null
        /// collection gives a balance of 0.
        /// </summary>
        public override global::System.Func<CardEntity, ApiCompanyFile, TApiEntity> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                return
                    (llblEntity, accountRightCompanyFile) => new TApiEntity
                    {
                        RowVersion = llblEntity.ChangeCtr.ToLong(),
                        Id = llblEntity.RecordId.ToString(CultureInfo.InvariantCulture),
                        CoLastName = llblEntity.IsIndividual ? llblEntity.Name : llblEntity.CompanyName,
                        FirstName = llblEntity.Name2,
                        Type = GetContactType((CardType)llblEntity.CardType),
                        IsIndividual = llblEntity.IsIndividual,
                        EnteredId = llblEntity.CardIdentifier,
                        IsActive = llblEntity.IsVisible,
                        Description = llblEntity.Notes,
                        Tags = llblEntity.CardTagMappings == null ? string.Empty : GetIdentifiers(llblEntity.CardTagMappings),
                        Addresses = GetAddresses(llblEntity.CardAddresses),
                        CurrentBalance = llblEntity.CardBalanceAndHistories == null ? 0m : llblEntity.CardBalanceAndHistories.Single().CurrentBalance
                    };
            }
        }

        /// <summary>
        /// A null collection yields a null list rather than an empty one, so Addresses stays null
        /// when no address rows were attached.
        /// </summary>
        private static List<Address> GetAddresses(IEnumerable<CardAddressEntity> cardaddresses)
        {
            return cardaddresses == null
                       ? null
                       : cardaddresses.Select(address => GetNewAddress(address)).ToList();
        }

        /// <summary>
        /// Matches on CardIdentifier, the user-entered id that the write helper sets from
        /// EnteredId, not on the RecordId exposed as Id.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id)
        {
            return CardFields.CardIdentifier == id;
        }

        /// <summary>
        /// Inclusions limit the columns fetched per path, and exclusions drop record ids and change
        /// counters from link rows. The tag and address sub-paths load exactly what GetIdentifiers
        /// and GetNewAddress read. The custom-list path fetches each value together with its parent
        /// list.
        /// </summary>
        public override EntityQuery<CardEntity> GetApiEntityQuery()
        {
            var cardQuery = new QueryFactory().Card.Where(IsExpectedCardType())
                .Include(ContactFields)
                .WithPath(CardEntity.PrefetchPathTaxCodes.WithInclusions(TaxCodeFields.Code))
                .WithPath(CardEntity.PrefetchPathCardCustomFieldValues)
                .WithPath(CardEntity.PrefetchPathCardBalanceAndHistories.WithInclusions(CardBalanceAndHistoryFields.CurrentBalance,
                                                                                        CardBalanceAndHistoryFields.CardId))
                .WithPath(CardEntity.PrefetchPathCardTagMappings
                            .WithExclusions(CardTagMappingFields.RecordId, CardTagMappingFields.ChangeCtr)
                            .WithSubPath(CardTagMappingEntity.PrefetchPathTag))
                .WithPath(CardEntity.PrefetchPathCardCustomListValues
                            .WithExclusions(CardCustomListValueFields.RecordId)
                            .WithSubPath(CardCustomListValueEntity.PrefetchPathCustomListValue
                                            .WithInclusions(CustomListValueFields.CustomListRecordId, CustomListValueFields.Value)
                                            .WithSubPath(CustomListValueEntity.PrefetchPathCustomList)))
                .WithPath(CardEntity.PrefetchPathCardAddresses
                            .WithExclusions(CardAddressFields.RecordId, CardAddressFields.ChangeCtr)
                            .WithSubPath(CardAddressEntity.PrefetchPathAddress
                                            .WithInclusions(AddressFields.Street,
                                                AddressFields.City,
                                                AddressFields.State,
                                                AddressFields.PostalCode,
                                                AddressFields.Country,
                                                AddressFields.Phone01,
                                                AddressFields.Phone02,
                                                AddressFields.Phone03,
                                                AddressFields.Fax,
                                                AddressFields.Email,
                                                AddressFields.WebAddress,
                                                AddressFields.ContactName,
                                                AddressFields.Salutation)));
            return cardQuery;
        }

        /// <summary>
        /// Joins tag text with no separator and skips mappings whose Tag was not loaded, so tags
        /// "A" and "B" give "AB". A null input gives an empty string.
        /// </summary>
        private static string GetIdentifiers(IEnumerable<CardTagMappingEntity> cardTagMapping)
        {
            if (cardTagMapping == null) return string.Empty;
            var sb = new StringBuilder();
            cardTagMapping.Where(a => a.Tag != null).ForEach(t => sb.Append(t.Tag.Tag));
            return sb.ToString();
        }

        /// <summary>
        /// Reads every field through cardaddress.Address, so it depends on the address sub-path
        /// having been prefetched. Index comes from the link row's AddressIndex, which the write
        /// helper uses to find the matching slot.
        /// </summary>
        private static Address GetNewAddress(CardAddressEntity cardaddress)
        {
            return cardaddress == null
                       ? null
                       : new Address
                       {
                           Index = cardaddress.AddressIndex,
                           Street = cardaddress.Address.Street,
                           City = cardaddress.Address.City,
                           State = cardaddress.Address.State,
                           PostCode = cardaddress.Address.PostalCode,
                           Country = cardaddress.Address.Country,
                           Phone1 = cardaddress.Address.Phone01,
                           Phone2 = cardaddress.Address.Phone02,
                           Phone3 = cardaddress.Address.Phone03,
                           Fax = cardaddress.Address.Fax,
                           Email = cardaddress.Address.Email,
                           Website = cardaddress.Address.WebAddress,
                           ContactName = cardaddress.Address.ContactName,
                           Salutation = cardaddress.Address.Salutation
                       };
        }
    }
}
