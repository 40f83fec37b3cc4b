using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using STPCategory = VALNEVIK.Huxley.API.Enums.STPCategory;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PayrollCategoryRepositoryQueryHelperBaseEx<T, TDto>
    {
        /// <summary>
        /// Single requires exactly one public method named ToValue. If another overload appears,
        /// type initialisation throws.
        /// </summary>
        private static readonly MethodInfo ToValueMethod =
            typeof(QuerySpecExtensionMethods).GetMethods().Single(m => m.Name == nameof(QuerySpecExtensionMethods.ToValue));

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException when surrogateKey is not a GUID.
            return Common.Extensions.PrimaryKeyQuery<PayrollCategoryEntity>(PayrollCategoryFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The projection of a payroll category row: the fields every payroll category has, and each property that
        /// TDto adds to PayrollCategoryDto read from the PayrollCategory field of the same name, where there is one.
        /// </summary>
        protected Expression<Func<TDto>> PayrollCategoriesExpression()
        {
            Expression<Func<TDto>> common = () => new TDto
            {
                RecordId = PayrollCategoryFields.RecordId.ToValue<int>(),
                ChangeCtr = PayrollCategoryFields.ChangeCtr.ToValue<byte[]>(),
                UID = PayrollCategoryFields.Uid.ToValue<Guid>(),
                AccountId = PayrollCategoryFields.AccountId.ToValue<int?>(),
                Type = PayrollCategoryFields.Type.ToValue<PayrollCategoryType>(),
                Description = PayrollCategoryFields.Description.ToValue<string>(),
                StpCategory = PayrollCategoryFields.StpCategory.ToValue<STPCategory?>()
            };

            // Only writable properties that PayrollCategoryDto itself lacks are added. A property
            // with no matching field is skipped silently, so renaming one only stops it being
            // filled.
            var added = typeof(TDto).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && typeof(PayrollCategoryDto).GetProperty(p.Name) == null)
                .Select(p => new { Property = p, Field = FieldOf(p.Name) })
                .Where(x => x.Field != null)
                .Select(x => (MemberBinding)Expression.Bind(x.Property,
                    Expression.Call(ToValueMethod.MakeGenericMethod(x.Property.PropertyType), x.Field)));

            // The cast holds because the body of common is an object initializer. Its constructor
            // and bindings are reused, with the extra bindings appended.
            var init = (MemberInitExpression)common.Body;
            return Expression.Lambda<Func<TDto>>(Expression.MemberInit(init.NewExpression, init.Bindings.Concat(added)));
        }

        /// <summary>
        /// The field a DTO property reads: the PayrollCategory field of its name, or, for CalculationBasisPayrollCategoryXxx and
        /// LimitPayrollCategoryXxx (UID, Type, Description), field Xxx of the category that the calculation basis or the limit
        /// names, joined by the query helpers as "alias_payrollcategory" and "alias_payrollcategory2". A wage's RegularRateMultiplier
        /// is its PayRateMultiplier.
        /// </summary>
        private static Expression FieldOf(string name)
        {
            string alias = null;
            foreach (var prefix in new[] { "CalculationBasisPayrollCategory", "LimitPayrollCategory" })
            {
                // An ...Id property keeps its full name and reads the base row's own column. For
                // example, LimitPayrollCategoryId reads
                // PayrollCategoryFields.LimitPayrollCategoryId without an alias.
                if (name.StartsWith(prefix, StringComparison.Ordinal) && name != prefix + "Id")
                {
                    alias = prefix == "LimitPayrollCategory" ? "alias_payrollcategory2" : "alias_payrollcategory";
                    // For example, LimitPayrollCategoryUID becomes Uid on alias_payrollcategory2,
                    // and CalculationBasisPayrollCategoryDescription becomes Description on
                    // alias_payrollcategory.
                    name = name.Substring(prefix.Length) == "UID" ? "Uid" : name.Substring(prefix.Length);
                }
            }

            var field = typeof(PayrollCategoryFields).GetProperty(name == "RegularRateMultiplier" ? "PayRateMultiplier" : name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                return null;
            var access = Expression.Property(null, field);
            // The alias is applied through a call node to Aliased. The GetMethod lookup finds
            // Aliased only because it is non-public and static.
            return alias == null
                ? (Expression)access
                : Expression.Call(typeof(PayrollCategoryRepositoryQueryHelperBaseEx<T, TDto>).GetMethod(nameof(Aliased), BindingFlags.NonPublic | BindingFlags.Static), access, Expression.Constant(alias));
        }

        /// <summary>
        /// Must stay private static with this name, because FieldOf finds it by reflection using
        /// these binding flags.
        /// </summary>
        private static EntityField2 Aliased(EntityField2 field, string alias) => field.SetObjectAlias(alias);
    }
}
