/*
 * Lookup entry for an activity, with an optional income account id.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IActivityLookup : ILookup
    {
        Nullable<int> IncomeAccountId { get; set; }
    }
}
