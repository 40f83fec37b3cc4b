/*
 * Builds the queries that read payroll category links and reads the tax table revision date. Both
 * link queries join a link table to the payroll category table twice. The unaliased copy is the
 * category that owns the link, so PayrollCategoryFields in the caller's predicate test the owner.
 * The copy under LinkedCategoryAlias supplies the UID, type and description of the category at the
 * other end. Both queries fill the same PayrollCategoryLinkDto, which carries the owner's record
 * id beside the linked category's fields.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal static partial class PayrollCategoryExtensions
    {
        /// <summary>
        /// Names the second join of the payroll category table. A field of the far category that
        /// lacks this alias resolves to the owning category instead.
        /// </summary>
        private const string LinkedCategoryAlias = "LinkedCategory";

        /// <summary>
        /// The exemptions of the payroll categories the predicate selects: one row per exempt category.
        /// </summary>
        private static DynamicQuery<PayrollCategoryLinkDto> ExemptionLinkQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner joins drop an exemption row whose owning or exempt category is missing, so
            // each row returned names two existing categories.
            var query = factory.Create()
                .From(factory.PayrollCategoryExemption
                    .InnerJoin(factory.PayrollCategory).On(PayrollCategoryFields.RecordId == PayrollCategoryExemptionFields.PayrollCategoryId)
                    .InnerJoin(factory.PayrollCategory.As(LinkedCategoryAlias))
                    .On(PayrollCategoryFields.RecordId.SetObjectAlias(LinkedCategoryAlias) == PayrollCategoryExemptionFields.ExemptPayrollCategoryId))
                .Select(() => new PayrollCategoryLinkDto
                {
                    PayrollCategoryId = PayrollCategoryExemptionFields.PayrollCategoryId.ToValue<int>(),
                    ExemptCategoryUid = PayrollCategoryFields.Uid.SetObjectAlias(LinkedCategoryAlias).ToValue<Guid>(),
                    Type = PayrollCategoryFields.Type.SetObjectAlias(LinkedCategoryAlias).ToValue<PayrollCategoryType>(),
                    Description = PayrollCategoryFields.Description.SetObjectAlias(LinkedCategoryAlias).ToValue<string>()
                });
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The categories linked to the payroll categories the predicate selects (such as an entitlement's wage categories).
        /// </summary>
        private static DynamicQuery<PayrollCategoryLinkDto> LinkedPayrollCategoriesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // This query has the same shape as the exemption query but reads from
            // LinkedPayrollCategory. The linked category's UID still goes into ExemptCategoryUid.
            var query = factory.Create()
                .From(factory.LinkedPayrollCategory
                    .InnerJoin(factory.PayrollCategory).On(PayrollCategoryFields.RecordId == LinkedPayrollCategoryFields.PayrollCategoryId)
                    .InnerJoin(factory.PayrollCategory.As(LinkedCategoryAlias))
                    .On(PayrollCategoryFields.RecordId.SetObjectAlias(LinkedCategoryAlias) == LinkedPayrollCategoryFields.LinkedPayrollCategoryId))
                .Select(() => new PayrollCategoryLinkDto
                {
                    PayrollCategoryId = LinkedPayrollCategoryFields.PayrollCategoryId.ToValue<int>(),
                    ExemptCategoryUid = PayrollCategoryFields.Uid.SetObjectAlias(LinkedCategoryAlias).ToValue<Guid>(),
                    Type = PayrollCategoryFields.Type.SetObjectAlias(LinkedCategoryAlias).ToValue<PayrollCategoryType>(),
                    Description = PayrollCategoryFields.Description.SetObjectAlias(LinkedCategoryAlias).ToValue<string>()
                });
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>The revision date of the tax tables loaded into the company file: the latest of the tables' dates.</summary>
        public static DateTime? GetTaxTableRevisionDate(this ApiAdapter adapter)
        {
            var query = new QueryFactory().Create().Select(() => TaxTableFields.RevisionDate.ToValue<DateTime?>());
            // Max over nullable dates skips null revision dates and returns null when there are no
            // rows, so a company file with no tax tables yields null instead of throwing.
            return adapter.FetchQuery(query).Max();
        }
    }
}
