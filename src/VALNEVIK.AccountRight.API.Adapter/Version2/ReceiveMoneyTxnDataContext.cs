/*
 * Holds the lookup delegates used while processing money-received transactions: UID-to-id
 * resolvers, card and payment-method lookups, default accounts, preferences and tax codes.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class ReceiveMoneyTxnDataContext : IReceiveMoneyTxnDataContext
    {
        /// <summary>
        /// Every property except GetTaxCodes has a private setter, so only code inside this partial
        /// class can assign it.
        /// </summary>
        public Func<Guid, int?> GetAccountId { get; private set; }
        public Func<int?> GetCardId { get; private set; }
        public Func<Guid, int?> GetCategoryId { get; private set; }
        public Func<Guid, int?> GetJobId { get; private set; }
        /// <summary>
        /// Maps an optional id to cash receipt text. A null argument is accepted by the delegate's
        /// signature.
        /// </summary>
        public Func<int?, string> GetCashReceiptText { get; private set; }
        public Func<string, int?> GetPaymentMethodId { get; private set; }
        public Func<DefaultAccountSettingType, int?> GetDefaultAccountId { get; private set; }
        public Func<Huxley.API.Core.IAccountingProperties> GetAccountingProperties { get; private set; }
        public Func<Huxley.API.Entities.IIntCompanyPreferences> GetPreferences { get; private set; }
        /// <summary>
        /// This property has a public setter, so code outside the class can replace the tax code
        /// lookup after construction.
        /// </summary>
        public Func<IDictionary<int, Huxley.API.Entities.ITaxCode>> GetTaxCodes { get; set; }
    }
}
