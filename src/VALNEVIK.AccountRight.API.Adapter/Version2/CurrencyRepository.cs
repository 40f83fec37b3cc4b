/*
 * Exposes company-file currencies through the v2 API by pairing a query helper, which reads
 * currency rows and maps them to API Currency objects, with a command helper, which copies API
 * values back onto a currency aggregate. The repository itself only wires the two helpers and the
 * request log writer into its base class. Reading a single currency depends on call order:
 * GetSelectedItemPredicate stores the requested id, and GetApiEntities later reuses that stored id
 * to filter the fetched rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using CurrencyEntity = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.CurrencyEntity;
using ICurrencyEntity = VALNEVIK.Huxley.API.Services.Entities.ICurrencyService;
using ISAPICurrency = VALNEVIK.Huxley.Services.API.Entities.ISAPICurrency;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CurrencyRepository : AccountRightRepository4<ICurrency, IRepositoryCommandHelper4<ICurrency, Currency, ICurrencyEntity>, ICurrencyEntity, CurrencyEntity, Currency>
    {
        /// <summary>
        /// Builds both helpers around the same log writer, and gives the command helper a new
        /// CommandContext for each repository instance.
        /// </summary>
        public CurrencyRepository(IApiRequestLogWriter requestLogWriter)
            : base(new CurrencyRepositoryQueryHelper(requestLogWriter),
                   new CurrencyRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                   requestLogWriter)
        {
        }

        /// <summary>
        /// Internal constructor for testing.
        /// </summary>
        internal CurrencyRepository(IRepositoryQueryHelper2<CurrencyEntity, Currency> queryHelper, IRepositoryCommandHelper4<ICurrency, Currency, ICurrencyEntity> commandHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }

    internal class CurrencyRepositoryCommandHelper : CommandHelperBase4<ICurrency, Currency, ICurrencyEntity, ICommandContext>
    {
        public CurrencyRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Writes only the row version, UID and manual exchange rate onto the aggregate and returns
        /// that same aggregate. Code and name on the API object are not copied.
        /// </summary>
        public override ICurrency MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Currency apiEntity, ICurrency huxleyAggregate, params object[] args)
        {
            // RowVersion is turned into the byte form kept in ChangeCtr, the reverse of the ToLong
            // conversion in the query helper's mapping.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            ((ISAPICurrency)huxleyAggregate).UID = apiEntity.UID;
            huxleyAggregate.ManualExchangeRate = apiEntity.CurrencyRate;

            return huxleyAggregate;
        }

        protected override Guid? GetUidFromAggregate(ICurrency huxleyAggregate)
        {
            return ((ISAPICurrency)huxleyAggregate).UID;
        }
    }

    internal partial class CurrencyRepositoryQueryHelper : QueryHelperBase2<CurrencyEntity, Currency>
    {
        // ReSharper disable once InconsistentNaming
        private string _surrogateKey;

        public CurrencyRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// A currency row with no Uid yields Guid.Empty rather than failing.
        /// </summary>
        protected override Guid GetEntityIdentifier(CurrencyEntity huxleyEntity)
        {
            return huxleyEntity.Uid.GetValueOrDefault();
        }

        public override Func<CurrencyEntity, ApiCompanyFile, Currency> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                return (_huxleyEntity, _companyFile) =>
                {
                    var apiEntity = new Currency
                    {
                        RowVersion = _huxleyEntity.ChangeCtr.ToLong(),
                        Code = _huxleyEntity.Code,
                        CurrencyName = _huxleyEntity.Name,
                        CurrencyRate = _huxleyEntity.ManualExchangeRate,
                        UID = GetEntityIdentifier(_huxleyEntity)
                    };
                    return apiEntity;
                };
            }
        }

        /// <summary>
        /// Throws FormatException for an id that is not a GUID string. The id is also kept in
        /// _surrogateKey for a later GetApiEntities call on this instance.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id)
        {
            _surrogateKey = id;
            return CurrencyFields.Uid == new Guid(id);
        }

        public override IQueryable<Currency> GetApiEntities(ApiCompanyFile accountRightCompanyFile,
                                                            IPredicate entityFilter = null)
        {
            var query = GetCurrencyEntity();

            using (var dbContext = new ApiAdapter(accountRightCompanyFile))
            {
                // Times the fetch and the filter, and writes the elapsed time to the request log
                // under this class and method name.
                using (new StopwatchProfiling(RequestLogWriter, $"{nameof(CurrencyRepositoryQueryHelper)}::{nameof(GetApiEntities)}({typeof(Currency).Name})"))
                {
                    var values = dbContext.FetchQuery<Currency>(query);

                    if (entityFilter != null)
                    {
                        // The filter's contents are never evaluated. Any non-null filter narrows
                        // the rows to the UID stored by GetSelectedItemPredicate, so that method
                        // must run first on this instance; otherwise new Guid receives null and
                        // throws.
                        values = values.Where(a => a.UID == new Guid(_surrogateKey)).ToList() ;
                    }

                    // Filtering finishes before the adapter is disposed at the end of the using
                    // block.
                    return values.AsQueryable();
                }
            }
        }
    }
}
