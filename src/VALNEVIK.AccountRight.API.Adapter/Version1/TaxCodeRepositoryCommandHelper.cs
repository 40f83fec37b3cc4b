namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    #region

    using System.Linq;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;

    using TaxCodeType = VALNEVIK.AccountRight.API.Version1.Contracts.TaxCodeType;

    #endregion

    /// <summary>
    /// Maps tax code API entities onto aggregates, resolving account ids to record ids.
    /// </summary>
    public class TaxCodeRepositoryCommandHelper : CommandHelperBase<ITaxCode, TaxCode, ITaxCodeService>
    {
        #region Constructors and Destructors

        public TaxCodeRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        #endregion

        #region Public Methods and Operators

        public override ITaxCode MapApiEntityToHuxleyAggregate(
            ApiCompanyFile companyFile,
            TaxCode apiEntity,
            ITaxCode huxleyAggregate,
            params object[] args)
        {
            // The row version sent by the client is carried into ChangeCtr on the aggregate.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Code = apiEntity.Id;
            huxleyAggregate.Description = apiEntity.Description;
            huxleyAggregate.CodeType = apiEntity.TaxCodeType;
            // The decimal rate is stored as a double, so the value may not round-trip exactly.
            huxleyAggregate.Rate = (double)apiEntity.Rate;

            var taxCollectedAccountId = apiEntity.TaxCollectedAccountId;
            var taxPaidAccountId = apiEntity.TaxPaidAccountId;
            // Some types take their accounts from type-specific fields. ImportDuty replaces only
            // the paid account. Both withholding types replace both accounts. All other types use
            // TaxCollectedAccountId and TaxPaidAccountId.
            switch (apiEntity.TaxCodeType)
            {
                case TaxCodeType.ImportDuty:
                    taxPaidAccountId = apiEntity.ImportDutyPayableAccountId;
                    break;
                case TaxCodeType.WithholdingTaxResident:
                case TaxCodeType.WithholdingTaxNonResident:
                    taxCollectedAccountId = apiEntity.WithholdingCreditAccountId;
                    taxPaidAccountId = apiEntity.WithholdingPayableAccountId;
                    break;
            }

            // A null, empty or whitespace id clears the link and skips the lookup.
            if (string.IsNullOrWhiteSpace(taxCollectedAccountId))
            {
                huxleyAggregate.CollectedAccountId = null;
            }
            else
            {
                // An id that matches no account is stored as 0, not rejected.
                huxleyAggregate.CollectedAccountId = this.GetAccountRecordId(companyFile, taxCollectedAccountId);
            }

            if (string.IsNullOrWhiteSpace(taxPaidAccountId))
            {
                huxleyAggregate.PaidAccountId = null;
            }
            else
            {
                huxleyAggregate.PaidAccountId = this.GetAccountRecordId(companyFile, taxPaidAccountId);
            }

            huxleyAggregate.Threshold = apiEntity.Threshold;

            return huxleyAggregate;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Code is the aggregate's identity, matching Code = apiEntity.Id in the mapping above.
        /// </summary>
        protected override string GetIdFromAggregate(ITaxCode huxleyAggregate)
        {
            return huxleyAggregate.Code;
        }

        /// <summary>
        /// surrogateKey must have the form "&lt;AcctType&gt;-&lt;AccountNumber&gt;". For example, a
        /// type that converts to "1" and number "1100" gives "1-1100". The key includes the type
        /// because an account number alone may not be unique.
        /// </summary>
        public int GetAccountRecordId(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            //// As accounts can now not be unique by just their number we need to get the record id as follows
            //// There is a somewhat risk that the calling company file has two accounts with the same number but different type
            //// In this corner case we will assume the calling company file will provide the correct type in conjunction with the acc number
            //// This will be far safer than not being able to apply tax to an account because it needs to be unique and it isn't

            using (var apiAdapter = new ApiAdapter(accountRightCompanyFile))
            {
                EntityField2 acctField = new EntityField2(
                    "FullAccountNumber",
                    ConvertFunctions.ToString(AccountFields.AcctType)
                        .Add(Functions.Constant("-"))
                        .Add(ConvertFunctions.ToString(AccountFields.AccountNumber)));

                var query =
                    new QueryFactory().Account.Where(acctField.In(surrogateKey))
                        .Include(
                            AccountFields.RecordId,
                            AccountFields.AcctType,
                            AccountFields.AccountNumber);
                // There is no ordering, so if several accounts match, which one comes first is not
                // defined.
                var accountEntity = apiAdapter.FetchQueryEntity(query).FirstOrDefault();

                // Returns 0 when no account matches.
                return accountEntity != null ? accountEntity.RecordId : 0;
            }
        }

        #endregion
    }
}
