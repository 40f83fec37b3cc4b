/*
 * Supplies the currency queries: an unfiltered entity query over the Currency table and a
 * projection of each currency onto the API Currency resource.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;
using CurrencyEntity = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.CurrencyEntity;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class CurrencyRepositoryQueryHelper
    {
        /// <summary>
        /// No filter is applied, so the query covers every currency row.
        /// </summary>
        public override EntityQuery<CurrencyEntity> GetApiEntityQuery()
        {
            return new QueryFactory().Currency;
        }

        /// <summary>
        /// The company file's currencies, projected onto the API resource.
        /// </summary>
        private DynamicQuery<Currency> GetCurrencyEntity()
        {
            // The ChangeCtr bytes become the numeric RowVersion through ToLong. GetValueOrDefault
            // lets a row with a null UID project without failing. CurrencyRate is read from the
            // manual exchange rate field.
            return new QueryFactory().Create()
                .Select(() => new Currency
                {
                    RowVersion = CurrencyFields.ChangeCtr.ToValue<byte[]>().ToLong(),
                    Code = CurrencyFields.Code.ToValue<string>(),
                    CurrencyName = CurrencyFields.Name.ToValue<string>(),
                    CurrencyRate = CurrencyFields.ManualExchangeRate.ToValue<decimal>(),
                    UID = CurrencyFields.Uid.ToValue<Guid?>().GetValueOrDefault()
                });
        }
    }
}
