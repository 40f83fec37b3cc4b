/*
 * Builds the LLBLGen QuerySpec queries that read locations. One query selects a location's primary
 * key from its UID string. The other projects each location into a LocationDto, with its address
 * nested as an AddressDto, and filters the rows by a predicate the caller supplies. Both methods
 * only build queries; the caller runs them.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class LocationRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws a FormatException when the key is not a GUID, so a malformed key
            // fails here instead of matching no row.
            return Common.Extensions.PrimaryKeyQuery<LocationEntity>(LocationFields.Uid == Guid.Parse(surrogateKey));
        }

        private DynamicQuery<LocationDto> LocationsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The left join keeps a location that has no address row. That location's AddressDto
            // fields then come back null instead of the location being dropped.
            var query = factory.Create()
                .From(factory.Location.LeftJoin(factory.Address).On(AddressFields.RecordId == LocationFields.AddressId))
                .Select(() => new LocationDto
                {
                    RecordId = LocationFields.RecordId.ToValue<int>(),
                    UID = LocationFields.Uid.ToValue<Guid>(),
                    ChangeCtr = LocationFields.ChangeCtr.ToValue<byte[]>(),
                    Identifier = LocationFields.Identifier.ToValue<string>(),
                    Name = LocationFields.Name.ToValue<string>(),
                    IsActive = LocationFields.IsActive.ToValue<bool>(),
                    CanSell = LocationFields.CanSell.ToValue<bool>(),
                    Notes = LocationFields.Notes.ToValue<string>(),
                    Address = new AddressDto
                    {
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
                    }
                });
            // The caller's filter is ANDed onto the joined query, so the predicate may test
            // Location fields and Address fields alike.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
