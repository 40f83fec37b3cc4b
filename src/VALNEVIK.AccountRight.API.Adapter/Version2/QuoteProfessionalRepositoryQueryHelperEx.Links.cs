/*
 * Gives the professional quote helper its account and tax code lookups by passing the adapter to
 * the shared AdapterLinkHelpers, keyed by record id.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteProfessionalRepositoryQueryHelperEx
    {
        private static Dictionary<int, AccountLink> GetAccountLinks(ApiAdapter adapter) => AdapterLinkHelpers.GetAccountLinks(adapter);

        private static Dictionary<int, TaxCodeLinkAndType> GetTaxCodeLinks(ApiAdapter adapter) => AdapterLinkHelpers.GetTaxCodeLinks(adapter);
    }
}
