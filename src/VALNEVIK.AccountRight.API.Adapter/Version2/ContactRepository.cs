/*
 * Defines flat address and contact shapes, a read-only contact repository, and helpers that copy
 * contract data onto Huxley card objects. The repository hands all querying to a query helper, and
 * the same request log writer goes to both the helper and the base class. The command helpers
 * change the objects they are given in place. MapAddress copies address fields across, and
 * MapCustomList replaces a card's single choice in one custom list, adding a new list value when
 * the text is not yet there.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FunctionalExtensions = VALNEVIK.AccountRight.API.Core.Utilities.Extensions.FunctionalExtensions;
    using Contact = VALNEVIK.AccountRight.API.Version2.Contracts.Contact;
    using Address = VALNEVIK.AccountRight.API.Version2.Contracts.Address;

    /// <summary>
    /// Flat address row, with one row per card address, identified by CardId plus AddressIndex.
    /// </summary>
    public class AddressDto
    {
        public int CardId { get; set; }

        public int AddressIndex { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }

        public string Phone01 { get; set; }

        public string Phone02 { get; set; }

        public string Phone03 { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string WebAddress { get; set; }

        public string ContactName { get; set; }

        public string Salutation { get; set; }
    }

    /// <summary>
    /// Flat contact row; the nullable ImageId, CurrentBalance and CurrencyId can each be absent.
    /// </summary>
    public class ContactDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public int? ImageId { get; set; }

        public byte[] ChangeCtr { get; set; }

        public string CompanyName { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public bool IsIndividual { get; set; }

        public short Type { get; set; }

        public string DisplayID { get; set; }

        public bool IsActive { get; set; }

        public string Notes { get; set; }

        public decimal? CurrentBalance { get; set; }

        public DateTime LastModified { get; set; }
        public int? CurrencyId { get; set; }
    }

    /// <summary>
    /// Read-only: it only passes a query helper to the base class and defines no write methods.
    /// </summary>
    public class ContactRepository : ReadableRepositoryEx<Contact>
    {
        public ContactRepository(IApiRequestLogWriter requestLogWriter)
            : base(new ContactRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }

    internal static partial class ContactRepositoryCommandHelperExtensions
    {
        /// <summary>
        /// Fills the given Huxley address and returns that same instance; field names differ
        /// between the two sides, such as PostCode to PostalCode, Phone1 to Phone01 and Website to
        /// WebAddress.
        /// </summary>
        private static global::VALNEVIK.Huxley.API.ValueObjects.IAddress MapAddress(Address address, global::VALNEVIK.Huxley.API.ValueObjects.IAddress huxleyAddress)
        {
            huxleyAddress.Salutation = address.Salutation;
            huxleyAddress.Street = address.Street;
            huxleyAddress.City = address.City;
            huxleyAddress.State = address.State;
            huxleyAddress.Country = address.Country;
            huxleyAddress.PostalCode = address.PostCode;
            huxleyAddress.Phone01 = address.Phone1;
            huxleyAddress.Phone02 = address.Phone2;
            huxleyAddress.Phone03 = address.Phone3;
            huxleyAddress.Fax = address.Fax;
            huxleyAddress.Email = address.Email;
            huxleyAddress.WebAddress = address.Website;
            huxleyAddress.ContactName = address.ContactName;
            return huxleyAddress;
        }


        /// <summary>
        /// index picks which custom list of the card's type is meant; after the call the card holds
        /// at most one value from that list.
        /// </summary>
        private static void MapCustomList(ApiCompanyFile accountRightCompanyFile, ICard contact, int index, string listText)
        {
            CustomListType type;
            var cardType = contact.Type;
            // Employee, Personal and Supplier cards map to their own list types, and every other
            // card type falls back to the customer lists.
            switch (cardType)
            {
                case CardType.Employee:
                    type = CustomListType.EmployeeCustom;
                    break;
                case CardType.Personal:
                    type = CustomListType.PersonalCustom;
                    break;
                case CardType.Supplier:
                    type = CustomListType.SupplierCustom;
                    break;
                default:
                    type = CustomListType.CustomerCustom;
                    break;
            }
            ICustomListService customListService = accountRightCompanyFile.CreateService<ICustomListService>();
            var cardCustomValueService = accountRightCompanyFile.CreateService<ICustomListValueService>();
            ICustomList customListByTypeIndex = customListService.GetCustomListByTypeIndex(type, index);
            IEnumerable<ICustomListValue> customListValues = cardCustomValueService.GetValuesByList(customListByTypeIndex.Id);
            // ToList takes a copy of the matches before any are removed, so the card's collection
            // is not changed while Intersect is still reading it.
            foreach (var id in contact.CustomListValues.Intersect(customListValues.Select((ICustomListValue v) => v.Id)).ToList())
            {
                contact.CustomListValues.Remove(id);
            }
            // Blank or whitespace text only clears the old choice and adds nothing.
            if (!string.IsNullOrWhiteSpace(listText))
            {
                // The match uses ordinal string equality, so "Gold" and "gold" count as different
                // values, and the second would be inserted as a new one.
                ICustomListValue customListValue = customListValues.FirstOrDefault(delegate (ICustomListValue a)
                {
                    string value = a.Value;
                    string isLinkedTo = listText;
                    return value == isLinkedTo;
                });
                if (customListValue == null)
                {
                    // The value is created under the list's Id and saved, and only then is its Id
                    // attached to the card.
                    ICustomListValue newCustomListValue = cardCustomValueService.GetNewCustomListValue(customListByTypeIndex.Id);
                    newCustomListValue.Value = listText;
                    customListValue = cardCustomValueService.InsertItem(newCustomListValue);
                }
                contact.CustomListValues.Add(customListValue.Id);
            }
        }
    }
}
