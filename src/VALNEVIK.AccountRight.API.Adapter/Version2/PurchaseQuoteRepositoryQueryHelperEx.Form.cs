/*
 * Gives the purchase quote its form record lookup, where the quote's id, as a surrogate key
 * string, resolves to a record id or to nothing.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PurchaseQuoteRepositoryQueryHelperEx<TQuote>
    {
        /// <summary>The quote's record, which its form document is printed from.</summary>
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            var recordId = GetPrimaryKeyValue((ApiCompanyFile)context, id.ToString());

            // An id with no record gives null, not a form info with record id zero.
            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }
    }
}
