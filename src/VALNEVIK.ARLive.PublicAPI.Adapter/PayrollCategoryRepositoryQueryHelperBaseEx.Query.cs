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
        private static readonly MethodInfo ToValueMethod =
            typeof(QuerySpecExtensionMethods).GetMethods().Single(m => m.Name == nameof(QuerySpecExtensionMethods.ToValue));

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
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

            var added = typeof(TDto).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && typeof(PayrollCategoryDto).GetProperty(p.Name) == null)
                .Select(p => new { Property = p, Field = typeof(PayrollCategoryFields).GetProperty(p.Name, BindingFlags.Public | BindingFlags.Static) })
                .Where(x => x.Field != null)
                .Select(x => (MemberBinding)Expression.Bind(x.Property,
                    Expression.Call(ToValueMethod.MakeGenericMethod(x.Property.PropertyType), Expression.Property(null, x.Field))));

            var init = (MemberInitExpression)common.Body;
            return Expression.Lambda<Func<TDto>>(Expression.MemberInit(init.NewExpression, init.Bindings.Concat(added)));
        }
    }
}
