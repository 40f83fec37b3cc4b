/*
 * Maps stored accounting-property records to the API's AccountingProperties contract for read-only
 * repository queries. GetApiEntityQuery builds the fetch over a fixed list of fields.
 * GetSelectedItemPredicate narrows that fetch to one record by id. MapHuxleyLLBLEntityToApiEntity
 * turns each fetched entity into a contract object.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal class AccountingPropertiesRepositoryQueryHelper : QueryHelperBase<AccountingPropertyEntity, AccountingProperties>
    {
        public AccountingPropertiesRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// The company file argument is not used here. Only fields named in the Include list of
        /// GetApiEntityQuery are fetched, so any field read here must also appear in that list.
        /// </summary>
        public override Func<AccountingPropertyEntity, ApiCompanyFile, AccountingProperties> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                return (AccountingPropertyEntity _huxleyEntity, ApiCompanyFile _companyFile) =>
                {
                    AccountingProperties accountingProperties = new AccountingProperties();

                    // RowVersion comes from the ChangeCtr counter through ToLong. Id is the record
                    // id written as a string.
                    accountingProperties.RowVersion = _huxleyEntity.ChangeCtr.ToLong();
                    accountingProperties.Id = _huxleyEntity.RecordId.ToString();
                    accountingProperties.LastMonthFinancialYear = _huxleyEntity.LastFiscalMonth;
                    accountingProperties.CurrentFinancialYear = _huxleyEntity.CurrentFiscalYear;
                    accountingProperties.ConversionDate = _huxleyEntity.ConvertDate;
                    return accountingProperties;
                };
            }
        }

        public override IPredicate GetSelectedItemPredicate(string id)
        {
            // The string id is compared against RecordId through the LLBLGen field operator
            // overload, which yields a predicate rather than a bool.
            return AccountingPropertyFields.RecordId == id;
        }

        public override SD.LLBLGen.Pro.QuerySpec.EntityQuery<AccountingPropertyEntity> GetApiEntityQuery()
        {
            // See: https://www.llblgen.com/documentation/5.6/LLBLGen%20Pro%20Runtime%20Framework/Querying/W_QS_Including_subtype_info_(quick).htm
            return new QueryFactory().AccountingProperty.Include(
                    AccountingPropertyFields.ConvertDate,
                    AccountingPropertyFields.CurrentFiscalYear,
                    AccountingPropertyFields.LastFiscalMonth,
                    AccountingPropertyFields.LastRolloverDate,
                    AccountingPropertyFields.NumberPeriods,
                    AccountingPropertyFields.RecordId,
                    AccountingPropertyFields.ChangeCtr);
        }
    }
}
