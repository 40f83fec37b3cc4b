/*
 * Refers to a location by its UID and also carries its identifier and name.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class LocationLink
    {
        public Guid UID { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }
    }
}
