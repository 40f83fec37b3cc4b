/*
 * Fetches locations and maps them to the API Location contract, filtering single-location requests
 * in memory. GetSingleEntityPredicate stores the requested UID on the instance and returns an
 * empty predicate. GetEntities runs the location query and, whenever a predicate is passed, keeps
 * only the location whose UID matches the stored key. GetSingleEntityPredicate must therefore run
 * before GetEntities on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class LocationRepositoryQueryHelperEx : QueryHelperEx<Location>
    {
        /// <summary>
        /// Written by GetSingleEntityPredicate and read when the result of GetEntities is
        /// enumerated.
        /// </summary>
        private Guid _surrogateKey;

        public LocationRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override IEnumerable<Location> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<LocationDto> dtos;
            using (var api = new ApiAdapter(apiCompanyFile))
            {
                dtos = api.FetchQuery<LocationDto>(LocationsQuery(filterPredicate)).ToList();
            }

            // Renames some address fields along the way, such as PostalCode to PostCode, Phone01
            // to Phone1 and WebAddress to Website.
            var locations = dtos.Select(x => new Location()
                {
                    UID = x.UID, RowVersion = x.ChangeCtr.ToLong(), Name = x.Name, Identifier = x.Identifier,
                    IsActive = x.IsActive, Notes = x.Notes, CanSell = x.CanSell,
                    Address = new Address()
                    {
                        City = x.Address.City, Street = x.Address.Street, State = x.Address.State,
                        PostCode = x.Address.PostalCode,
                        Country = x.Address.Country, ContactName = x.Address.ContactName, Phone1 = x.Address.Phone01,
                        Phone2 = x.Address.Phone02, Phone3 = x.Address.Phone03, Email = x.Address.Email,
                        Fax = x.Address.Fax, Salutation = x.Address.Salutation, Website = x.Address.WebAddress
                    }
                })
                .Where(loc => filterPredicate == null || loc.UID == _surrogateKey);

            // The sequence is lazy, so the UID filter reads _surrogateKey when the caller
            // enumerates it, not when GetEntities returns.
            return locations;
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            _surrogateKey = id;
            return new PredicateExpression();
        }
    }
}
