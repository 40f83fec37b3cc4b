/*
 * Copies a contact resource onto a card aggregate and returns that same aggregate. The name fields
 * are filled according to IsIndividual. Addresses go only into locations the card already holds,
 * and each non-null custom list is passed on by its position. The per-address and per-list writes
 * are left to MapAddress and MapCustomList.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System.Collections.Generic;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.Huxley.API.Entities;
    using Contact = VALNEVIK.AccountRight.API.Version2.Contracts.Contact;
    using Address = VALNEVIK.AccountRight.API.Version2.Contracts.Address;

    internal static partial class ContactRepositoryCommandHelperExtensions
    {
        /// <summary>
        /// Maps the contact's own fields onto the card: names, display id, notes, active flag, the addresses the card
        /// has at the contact's address locations, and the custom list values the contact names.
        /// </summary>
        internal static T MapAggregate<T>(this Contact apiEntity, ApiCompanyFile companyFile, T huxleyAggregate) where T : class, ICard
        {
            // RowVersion is converted with ToBytes and stored as the card's ChangeCtr.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Identifier = apiEntity.DisplayID;
            huxleyAggregate.IsIndividual = apiEntity.IsIndividual;
            // An individual keeps its last name in Name and its first name in Name2, with
            // CompanyName cleared. A company gets null in both name fields, so switching
            // IsIndividual wipes the other kind of name.
            huxleyAggregate.Name = apiEntity.IsIndividual ? apiEntity.LastName : null;
            huxleyAggregate.Name2 = apiEntity.IsIndividual ? apiEntity.FirstName : null;
            huxleyAggregate.CompanyName = apiEntity.IsIndividual ? null : apiEntity.CompanyName;
            huxleyAggregate.IsVisible = apiEntity.IsActive;
            huxleyAggregate.Notes = apiEntity.Notes;

            // A null Addresses list counts as empty. An address whose Location is not already a
            // key of the card's Addresses is skipped, so no address slot is ever added here.
            foreach (var address in apiEntity.Addresses ?? new List<Address>())
            {
                if (huxleyAggregate.Addresses.TryGetValue(address.Location, out var huxleyAddress))
                {
                    MapAddress(address, huxleyAddress);
                }
            }

            // Positions are passed 1-based, so CustomList3 goes in as index 3. A null list leaves
            // the card's existing value for that position untouched.
            var customLists = new[] { apiEntity.CustomList1, apiEntity.CustomList2, apiEntity.CustomList3 };
            for (var i = 0; i < customLists.Length; i++)
            {
                if (customLists[i] != null)
                {
                    MapCustomList(companyFile, huxleyAggregate, i + 1, customLists[i].Value);
                }
            }

            return huxleyAggregate;
        }
    }
}
