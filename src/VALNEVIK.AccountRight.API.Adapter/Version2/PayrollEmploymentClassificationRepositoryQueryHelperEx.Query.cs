/*
 * Reads employment classifications under the alias "EC". It maps a UID string to a primary-key
 * lookup, and projects each row into a PayrollEmploymentClassificationDto whose Name is the
 * Description column. The rows are filtered first by the caller's predicate, then by the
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
    internal partial class PayrollEmploymentClassificationRepositoryQueryHelperEx
    {
        /// <summary>
        /// The FROM clause names the entity by this alias, so every projected field must carry the
        /// same alias to refer to that table.
        /// </summary>
        private const string Alias = "EC";

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws on a non-GUID key, so a malformed UID fails here and never reaches
            // the database.
            return Common.Extensions.PrimaryKeyQuery<EmploymentClassificationEntity>(EmploymentClassificationFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The employment classifications (read as "EC"), filtered.</summary>
        private DynamicQuery<PayrollEmploymentClassificationDto> PayrollEmploymentClassificationQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Every field below is set to Alias to match the aliased entity in the FROM clause.
            var query = factory.Create()
                .From(factory.EmploymentClassification.As(Alias).Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new PayrollEmploymentClassificationDto
                {
                    RecordId = EmploymentClassificationFields.RecordId.SetObjectAlias(Alias).ToValue<int>(),
                    UID = EmploymentClassificationFields.Uid.SetObjectAlias(Alias).ToValue<Guid>(),
                    ChangeCtr = EmploymentClassificationFields.ChangeCtr.SetObjectAlias(Alias).ToValue<byte[]>(),
                    Name = EmploymentClassificationFields.Description.SetObjectAlias(Alias).ToValue<string>()
                })
                .Where(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
