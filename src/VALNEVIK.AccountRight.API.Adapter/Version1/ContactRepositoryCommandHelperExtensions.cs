/*
 * Copies the editable fields of an incoming API contact onto an existing card aggregate and
 * returns that same aggregate, so a caller can cast it to a more specific card type and keep
 * filling it. Address details go only into address slots the aggregate already holds, matched by
 * index.
 */
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.AccountRight.API.Adapter.Common;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal static class ContactRepositoryCommandHelperExtensions
    {
        /// <summary>
        /// Individuals get the surname in Name and the first name in Name2, with CompanyName
        /// cleared. Organisations get CoLastName in CompanyName, with both name fields set to null,
        /// so flipping IsIndividual wipes the other layout.
        /// </summary>
        internal static T MapAggregate<T>(this Contact apiEntity, ApiCompanyFile companyFile, T huxleyAggregate) where T : class, ICard
        {
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Identifier = apiEntity.EnteredId;
            huxleyAggregate.IsIndividual = apiEntity.IsIndividual;
            huxleyAggregate.Name = apiEntity.IsIndividual ? apiEntity.CoLastName : null;
            huxleyAggregate.Name2 = apiEntity.IsIndividual ? apiEntity.FirstName : null;
            huxleyAggregate.CompanyName = apiEntity.IsIndividual ? null : apiEntity.CoLastName;
            huxleyAggregate.IsVisible = apiEntity.IsActive;
            huxleyAggregate.Notes = apiEntity.Description;
            // A null address list counts as empty and leaves every existing address untouched. An
            // incoming address whose Index has no slot in the aggregate is skipped, not added.
            foreach (var address in apiEntity.Addresses ?? new System.Collections.Generic.List<Address>())
            {
                if (huxleyAggregate.Addresses.TryGetValue(address.Index, out var huxleyAddress))
                {
                    MapAddress(address, huxleyAddress);
                }
            }
            return huxleyAggregate;
        }

        /// <summary>
        /// Overwrites each listed field of the target, nulls included, and returns the same
        /// instance.
        /// </summary>
        private static IAddress MapAddress(Address address, IAddress _address)
        {
            _address.Salutation = address.Salutation;
            _address.Street = address.Street;
            _address.City = address.City;
            _address.State = address.State;
            _address.Country = address.Country;
            _address.PostalCode = address.PostCode;
            _address.Phone01 = address.Phone1;
            _address.Phone02 = address.Phone2;
            _address.Phone03 = address.Phone3;
            _address.Fax = address.Fax;
            _address.Email = address.Email;
            _address.WebAddress = address.Website;
            _address.ContactName = address.ContactName;
            return _address;
        }
    }
}
