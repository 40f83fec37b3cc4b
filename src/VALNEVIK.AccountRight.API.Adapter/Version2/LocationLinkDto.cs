/*
 * Holds a location reference's optional UID, identifier and name as settable properties.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class LocationLinkDto
    {
        public Guid? UID { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }
    }
}
