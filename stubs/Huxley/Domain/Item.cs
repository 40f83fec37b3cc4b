// Stand-in for Huxley's generated LLBLGen classes of the Item table (the fields that callers use).
using System;
using System.Runtime.CompilerServices;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public partial class ItemEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public string ItemNumber { get => GetValue<string>(); set => SetValue(value); }
        public string ItemName { get => GetValue<string>(); set => SetValue(value); }
        public decimal NumberItemsPerSellingUnit { get => GetValue<decimal>(); set => SetValue(value); }
    }
}

namespace VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses
{
    public static class ItemFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ItemNumber => F();
        public static EntityField2 ItemName => F();
        public static EntityField2 NumberItemsPerSellingUnit => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ItemEntity));
    }
}
