/*
 * Row shape for item links; GetItemLinks copies Uid, Number and Name into an ItemLink.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    public class ItemLinkQueryDto
    {
        public int RecordId { get; set; }
       
        public Guid Uid { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }
    }
}
