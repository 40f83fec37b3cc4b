/*
 * Row shape for location links; GetLocationLinks copies Uid, Identifier and Name into a
 * LocationLink.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    public class LocationLinkQueryDto
    {
        public int RecordId { get; set; }
       
        public Guid Uid { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }
    }
}
