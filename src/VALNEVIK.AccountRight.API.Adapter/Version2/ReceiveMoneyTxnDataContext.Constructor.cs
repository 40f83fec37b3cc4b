/*
 * Gathers the lookups that mapping and validation of one receive money transaction use to turn its
 * links into company file record ids, all closed over the same company file, command context and
 * entity. Accounts and jobs are each fetched as one UID-to-lookup map covering every UID the
 * transaction names, and the per-UID getters read from that shared map. The other getters, except
 * the cash receipt text, are wrapped in Memoize.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class ReceiveMoneyTxnDataContext
    {
        /// <summary>
        /// What a receive money transaction names, looked up in the company file when first asked (then remembered).
        /// </summary>
        public ReceiveMoneyTxnDataContext(ApiCompanyFile companyFile, ICommandContext commandContext, ReceiveMoneyTxn entity)
        {
            var surrogateKeys = commandContext.SurrogateKeyHelper;
            // With no account UIDs the key helper is not called and the map is empty.
            var accounts = Extensions.Memoize(() => entity.GetAccountUIDs().Any()
                ? surrogateKeys.GetAccountsKeysMap(companyFile, entity.GetAccountUIDs())
                : new System.Collections.Generic.Dictionary<Guid, ILookup>());
            var jobs = Extensions.Memoize(() => entity.GetJobUIDs().Any()
                ? surrogateKeys.GetJobsKeysMap(companyFile, entity.GetJobUIDs())
                : new System.Collections.Generic.Dictionary<Guid, ILookup>());

            // A UID absent from the map gives null instead of throwing; line validation reports
            // that null as account not found.
            GetAccountId = uid => accounts().TryGetValue(uid, out var account) ? account.Id : (int?)null;
            GetJobId = uid => jobs().TryGetValue(uid, out var job) ? job.Id : (int?)null;
            // entity.GetCardId picks between lookup by UID and lookup by display id. The display
            // id lookup passes an empty Guid, and a null or empty display id returns null without
            // any lookup.
            GetCardId = Extensions.Memoize(() => entity.GetCardId(
                uid => surrogateKeys.GetCardId(companyFile, uid),
                displayId => string.IsNullOrEmpty(displayId) ? null : surrogateKeys.GetCardId(companyFile, Guid.Empty, displayId)));
            GetCategoryId = Extensions.Memoize((Guid uid) => surrogateKeys.GetCategoryId(companyFile, uid));
            GetPaymentMethodId = Extensions.Memoize((string method) => surrogateKeys.GetPaymentMethodId(companyFile, method));
            GetDefaultAccountId = Extensions.Memoize((DefaultAccountSettingType type) => commandContext.DefaultAccountHelper.GetDefaultAccountId(companyFile, type));
            GetAccountingProperties = Extensions.Memoize(() => companyFile.GetAccountingProperties());
            GetPreferences = Extensions.Memoize(() => companyFile.CreateService<ICompanyPreferencesService>().GetPreferences() as IIntCompanyPreferences);
            GetTaxCodes = Extensions.Memoize(() => new TaxCodeLookup(companyFile).TaxCodes);
            // The text of a receipt of the category: "Receipt", followed by the category's name when it has one.
            GetCashReceiptText = categoryId =>
            {
                // A null id never reaches the category service.
                var category = categoryId == null ? null : companyFile.CreateService<ICategoryService>().GetItemById(categoryId.Value);
                return category == null ? "Receipt" : "Receipt; " + category.Name;
            };
        }
    }
}
