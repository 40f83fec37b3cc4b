/*
 * Holds an item reference's optional UID, number and name as settable properties.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemLinkDto
    {
        public Guid? UID { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }        
    }
}
