// Stand-in for Huxley's generated LLBLGen classes of the payroll category link tables: a category's exemptions
// (PayrollCategoryExemption rows) and the categories linked to it, such as an entitlement's wage category (LinkedPayrollCategory rows).
using System.Runtime.CompilerServices;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public partial class PayrollCategoryExemptionEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int PayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
        public int ExemptPayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
    }

    public partial class LinkedPayrollCategoryEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int PayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
        public int LinkedPayrollCategoryId { get => GetValue<int>(); set => SetValue(value); }
    }
}

namespace VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses
{
    public static class PayrollCategoryExemptionFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 PayrollCategoryId => F();
        public static EntityField2 ExemptPayrollCategoryId => F();
        /// <summary>
        /// As in ItemFields, the field's name comes from the calling property's name, not from a
        /// generated field index as in LLBLGen.
        /// </summary>
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PayrollCategoryExemptionEntity));
    }

    public static class LinkedPayrollCategoryFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 PayrollCategoryId => F();
        public static EntityField2 LinkedPayrollCategoryId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(LinkedPayrollCategoryEntity));
    }
}
