/*
 * Reads tax tables: GetPrimaryKeyQuery turns a UID string into a primary-key lookup on TaxTable.
 * TaxTableQuery projects each TaxTable row into a PayrollCategoryTaxTableDto and narrows the rows
 * by the caller's predicate, then by the OData-related filter.
 */
using System;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class PayrollCategoryTaxTableRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws a FormatException for a key that is not a GUID, so only
            // well-formed UID strings get as far as a query.
            return Common.Extensions.PrimaryKeyQuery<TaxTableEntity>(TaxTableFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The tax tables, filtered.</summary>
        private DynamicQuery<PayrollCategoryTaxTableDto> TaxTableQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The tax table's Description column is what the API shows as Name; the OData-related
            // joins go into the FROM clause here, and the matching OData filter is added only
            // after the caller's predicate.
            var query = factory.Create()
                .From(factory.TaxTable.Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new PayrollCategoryTaxTableDto
                {
                    RecordId = TaxTableFields.RecordId.ToValue<int>(),
                    UID = TaxTableFields.Uid.ToValue<Guid>(),
                    ChangeCtr = TaxTableFields.ChangeCtr.ToValue<byte[]>(),
                    Name = TaxTableFields.Description.ToValue<string>()
                })
                .Where(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
