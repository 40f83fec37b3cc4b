/*
 * Holds three Guid-keyed lookup tables, for accounts, items and jobs; items use IItemLookup, while
 * accounts and jobs use ILookup.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BillSurrogateKeys
    {
        public IDictionary<Guid, ILookup> AccountLookups { get; set; }
        public IDictionary<Guid, IItemLookup> ItemLookups { get; set; }
        public IDictionary<Guid, ILookup> JobLookups { get; set; }
    }
}
