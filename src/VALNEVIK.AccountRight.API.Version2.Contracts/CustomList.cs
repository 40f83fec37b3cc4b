using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A custom list of the company file and its values; ListId is its record id, ListIndex its position among the lists of its type.
    /// </summary>
    public class CustomList : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public int ListId { get; set; }

        public bool IsSystem { get; set; }

        public int ListIndex { get; set; }

        public string ListName { get; set; }

        public CustomListsType ListType { get; set; }

        public List<CustomListValue> Values { get; set; }
    }
}
