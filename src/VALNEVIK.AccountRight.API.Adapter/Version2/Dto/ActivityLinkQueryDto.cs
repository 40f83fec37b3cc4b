/*
 * Row shape for activity links, read by GetActivityLinks and turned into ActivityLink objects.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    public class ActivityLinkQueryDto
    {
        public int RecordId { get; set; }
       
        public Guid Uid { get; set; }

        public string Name { get; set; }
    }
}
