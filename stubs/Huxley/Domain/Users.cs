// Stand-in for Huxley's generated LLBLGen classes of the company file's users and the roles each has (User and UserRole
// rows; the roles themselves are Role rows, see EntityClasses.cs).
using System;
using System.Runtime.CompilerServices;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public partial class UserEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public string UserName { get => GetValue<string>(); set => SetValue(value); }
        public string MydotIdentity { get => GetValue<string>(); set => SetValue(value); }
        public bool IsInactive { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsAdvisor { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsSystem { get => GetValue<bool>(); set => SetValue(value); }
    }

    public partial class UserRoleEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int UserId { get => GetValue<int>(); set => SetValue(value); }
        public int RoleId { get => GetValue<int>(); set => SetValue(value); }
    }
}

namespace VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses
{
    public static class UserFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 UserName => F();
        public static EntityField2 MydotIdentity => F();
        public static EntityField2 IsInactive => F();
        public static EntityField2 IsAdvisor => F();
        public static EntityField2 IsSystem => F();
        /// <summary>
        /// Each access builds a field from only the calling property's name and the entity type,
        /// whereas LLBLGen's generated helper classes create the field with its full field
        /// information, such as its data type and field index.
        /// </summary>
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(UserEntity));
    }

    public static class UserRoleFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 UserId => F();
        public static EntityField2 RoleId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(UserRoleEntity));
    }
}
