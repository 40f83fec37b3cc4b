/*
 * Reads superannuation funds under the alias "SF". GetPrimaryKeyQuery parses a UID string into a
 * primary-key lookup on SuperannuationFund. PayrollSuperannuationFundsQuery projects each fund
 * row, with its membership, contact and super product columns, into a
 * PayrollSuperannuationFundDto. Its rows are narrowed first by the caller's predicate, then by the
 * OData-related filter.
 */
using System;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PayrollSuperannuationFundRepositoryQueryHelperEx
    {
        /// <summary>
        /// The FROM clause uses this alias, so each field in the projection must be set to the same
        /// alias to refer to the fund table.
        /// </summary>
        private const string Alias = "SF";

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // A surrogate key that is not a GUID makes Guid.Parse throw a FormatException before
            // any query is built.
            return Common.Extensions.PrimaryKeyQuery<SuperannuationFundEntity>(SuperannuationFundFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The superannuation funds (read as "SF"), filtered.</summary>
        private DynamicQuery<PayrollSuperannuationFundDto> PayrollSuperannuationFundsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Some columns are renamed on the way out: Description becomes Name and
            // ContactPhoneNumber becomes PhoneNumber. FundType is read as a plain int, and
            // IsPaySuperFund as a non-nullable bool.
            var query = factory.Create()
                .From(factory.SuperannuationFund.As(Alias).Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new PayrollSuperannuationFundDto
                {
                    RecordId = SuperannuationFundFields.RecordId.SetObjectAlias(Alias).ToValue<int>(),
                    UID = SuperannuationFundFields.Uid.SetObjectAlias(Alias).ToValue<Guid>(),
                    ChangeCtr = SuperannuationFundFields.ChangeCtr.SetObjectAlias(Alias).ToValue<byte[]>(),
                    Name = SuperannuationFundFields.Description.SetObjectAlias(Alias).ToValue<string>(),
                    EmployerMembershipNumber = SuperannuationFundFields.EmployerMembershipNumber.SetObjectAlias(Alias).ToValue<string>(),
                    PhoneNumber = SuperannuationFundFields.ContactPhoneNumber.SetObjectAlias(Alias).ToValue<string>(),
                    Website = SuperannuationFundFields.Website.SetObjectAlias(Alias).ToValue<string>(),
                    FundType = SuperannuationFundFields.FundType.SetObjectAlias(Alias).ToValue<int>(),
                    IsPaySuperFund = SuperannuationFundFields.IsPaySuperFund.SetObjectAlias(Alias).ToValue<bool>(),
                    SuperProductAbn = SuperannuationFundFields.SuperProductAbn.SetObjectAlias(Alias).ToValue<string>(),
                    SuperProductId = SuperannuationFundFields.SuperProductId.SetObjectAlias(Alias).ToValue<string>(),
                    SuperProductName = SuperannuationFundFields.SuperProductName.SetObjectAlias(Alias).ToValue<string>()
                })
                .Where(filterPredicate);
            // The OData-related where filter is added last, on top of the caller's predicate, to
            // match the joins made in the FROM clause.
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
