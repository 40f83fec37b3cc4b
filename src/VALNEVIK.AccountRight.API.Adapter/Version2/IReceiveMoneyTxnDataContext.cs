using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Interface for the IReceiveMoneyTxnDataContext
    /// </summary>
    public interface IReceiveMoneyTxnDataContext
    {
        /// <summary>
        /// Func to get an Account Id from an uid
        /// </summary>
        Func<Guid, int?> GetAccountId { get; }

        /// <summary>
        /// Func to get a Card Id
        /// </summary>
        Func<int?> GetCardId { get; }
        
        /// <summary>
        /// Func to get an Category Id from an uid
        /// </summary>
        Func<Guid, int?> GetCategoryId { get; }

        /// <summary>
        /// Func to get an Job Id from an uid
        /// </summary>
        Func<Guid, int?> GetJobId { get; }

        /// <summary>
        /// Func to get IIntCompanyPreferences
        /// </summary>
        Func<IIntCompanyPreferences> GetPreferences { get; }

        /// <summary>
        /// Func to get IAccountingProperties
        /// </summary>
        Func<IAccountingProperties> GetAccountingProperties { get; }

        /// <summary>
        /// Func to get cash receipt text on the basis of ttansaction category
        /// </summary>
        Func<int?, string> GetCashReceiptText { get; }

        /// <summary>
        /// Func to get payment method id
        /// </summary>
        Func<string, int?> GetPaymentMethodId { get; }

        /// <summary>
        /// Func to get deafult account settings
        /// </summary>
        Func<DefaultAccountSettingType,int?> GetDefaultAccountId { get; }

        /// <summary>
        /// Func to get tax code
        /// </summary>
        Func<IDictionary<int, ITaxCode>> GetTaxCodes { get; set; }
    }
}
