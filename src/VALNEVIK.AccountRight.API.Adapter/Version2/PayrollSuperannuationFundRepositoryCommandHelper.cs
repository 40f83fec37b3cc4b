/*
 * Maps an API superannuation fund contract onto a Huxley ISuperannuationFund aggregate and inserts
 * new funds through CommandHelperBase4. The mapping overwrites fields on the aggregate it is given
 * and returns that same object. Inserts first obtain a blank aggregate from the fund service.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class PayrollSuperannuationFundRepositoryCommandHelper :
        CommandHelperBase4<
            ISuperannuationFund,
            Contracts.PayrollSuperannuationFund,
            ISuperannuationFundService,
            ICommandContext>
    {
        public PayrollSuperannuationFundRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(
                  requestLogWriter,
                  commandContext)
        {
        }

        public override ISuperannuationFund MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, Contracts.PayrollSuperannuationFund apiEntity, ISuperannuationFund huxleyAggregate, params object[] args)
        {
            // Name, PhoneNumber and Website land in differently named aggregate fields. These
            // copies, and the ones after the FundType block, are unconditional, so null values are
            // copied too.
            huxleyAggregate.Description = apiEntity.Name;
            huxleyAggregate.EmployerMembershipNumber = apiEntity.EmployerMembershipNumber;
            huxleyAggregate.ContactPhoneNumber = apiEntity.PhoneNumber;
            huxleyAggregate.Website = apiEntity.Website;

            // A null or empty FundType leaves the aggregate's current fund type unchanged.
            // Otherwise a numeric string is stored as parsed, and then the two names below
            // override it case-insensitively. For example, "1" gives 1, "selfmanagedsuperfund"
            // gives 1, and any other text such as "Other" changes nothing.
            if (!string.IsNullOrEmpty(apiEntity.FundType))
            {
                var fundTypeIntValue = 0;
                if (int.TryParse(apiEntity.FundType, out fundTypeIntValue))
                {
                    huxleyAggregate.FundType = fundTypeIntValue;
                }

                if (apiEntity.FundType.Equals("APRASuperFund", StringComparison.OrdinalIgnoreCase))
                {
                    huxleyAggregate.FundType = 0;
                }

                if (apiEntity.FundType.Equals("SelfManagedSuperFund", StringComparison.OrdinalIgnoreCase))
                {
                    huxleyAggregate.FundType = 1;
                }
            }

            huxleyAggregate.IsPaySuperFund = apiEntity.IsPaySuperFund;
            huxleyAggregate.SuperProductAbn = apiEntity.SuperProductAbn;
            huxleyAggregate.SuperProductId = apiEntity.SuperProductId;
            huxleyAggregate.SuperProductName = apiEntity.SuperProductName;
            return huxleyAggregate;
        }

        protected override Guid InsertInternal(ApiCompanyFile accountRightCompanyFile, Contracts.PayrollSuperannuationFund apiEntity, OperationContext context, Func<ISuperannuationFundService, ISuperannuationFund> newItemFactory = null, params object[] args)
        {
            // The context and newItemFactory passed in are ignored. The base always receives a new
            // OperationContext and a factory that asks the service for a new fund through
            // GetNewSuperannuationFund.
            return base.InsertInternal(accountRightCompanyFile, apiEntity, new OperationContext(), arg => arg.GetNewSuperannuationFund(), args);
        }
    }
}
