// Stand-in for Huxley's user service: login sessions, and the users of the company file with their roles. Rows:
//   User     {RecordId, Uid, ChangeCtr, LastModified, UserName, Password, IsInactive, IsAdvisor, IsSystem,
//             MydotIdentity (the my.VALNEVIK identity encoded with the key of the file and the user name, see
//             Utilities/Cryptography)}
//   UserRole {RecordId, UserId (User.RecordId), RoleId (Role.RecordId)}
//   Role     {RecordId, Uid, ChangeCtr, Name, IsSystem, SystemRoleEnum}  (read only)
// A user's name is required and unique (ignoring case); its roles must be Role rows. Online invitations and
// administration (inviteUser, isOnlineAdministrator) and the e-mail of a new user are not kept by the stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Cryptography;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class UserService : BusinessObjectService<IUser, User>, IUserService, VALNEVIK.Huxley.Services.API.EntityServices.ISAPIUserService
    {
        public UserService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "User";

        protected override string ObjectName => "user";

        public ILoginSession GetLoginSession(Guid sessionId, string userName)
            => LoginSessions.Find(Store.FilePath, sessionId, userName);

        public override IUser GetNewItem() => new User();

        public IUser CreateNewUser(string userName, string password, string email, string mydotIdentity, bool isAdvisor, bool inviteUser,
            bool isOnlineAdministrator, IEnumerable<int> roleIds)
        {
            var user = new User { Name = userName, Password = password, DecodedMydotIdentity = mydotIdentity, IsAdvisor = isAdvisor };
            foreach (var roleId in roleIds ?? Enumerable.Empty<int>())
                user.RoleIds.Add(roleId);
            return InsertItem(user);
        }

        public IUser CreateSystemUser(string userName, string password)
            => InsertItem(new User { Name = userName, Password = password, IsSystem = true });

        public void UpdateUser(IUser user, bool inviteUser) => UpdateItem(user);

        public void MakeUserActive(string userName) => SetActive(userName, true);

        public void MakeUserInactive(string userName) => SetActive(userName, false);

        public void DeleteSystemUser(int userId) => DeleteItem(userId);

        /// <summary>The user of a User row, with its roles.</summary>
        internal static User Read(CompanyFile companyFile, JObject row)
        {
            var user = Identify(new User(), row);
            user.Name = row.GetString("UserName");
            user.Password = row.GetString("Password") ?? string.Empty;
            user.IsActive = !row.GetBool("IsInactive");
            user.IsAdvisor = row.GetBool("IsAdvisor");
            user.IsSystem = row.GetBool("IsSystem");
            user.DecodedMydotIdentity = CryptographyHelper.DecodeText(new DatabaseKeyProvider(companyFile.FileKeyData).GetEmailValue(user.Name), row.GetString("MydotIdentity"));
            foreach (var userRole in Rows.Where(companyFile.Store, "UserRole", "UserId", user.Id))
                user.RoleIds.Add(userRole.GetInt("RoleId") ?? 0);
            return user;
        }

        protected override User Load(JObject row) => Read(CompanyFile, row);

        protected override void Validate(User user, JObject existingRow, ValidationErrors errors)
        {
            if (string.IsNullOrWhiteSpace(user.Name))
                errors.Add(ValidationCodes.ValueNotSpecified, "UserName", "The user name is required.");
            else if (ObjectRows.Any(r => r.GetInt("RecordId") != user.Id && string.Equals(r.GetString("UserName"), user.Name, StringComparison.OrdinalIgnoreCase)))
                errors.Add(AccessRightErrorCodes.UserNameInUse, "UserName", $"Another user has the name {user.Name}.");
            foreach (var roleId in user.RoleIds.Where(id => Rows.ById(Store, "Role", id) == null))
                errors.Add(ValidationCodes.ReferenceNotFound, "RoleIds", $"There is no role {roleId}.");
        }

        protected override void Write(User user, JObject row, bool isNew)
        {
            row.Set("UserName", user.Name);
            row.Set("Password", user.Password ?? string.Empty);
            row.Set("IsInactive", !user.IsActive);
            row.Set("IsAdvisor", user.IsAdvisor);
            row.Set("IsSystem", user.IsSystem);
            row.Set("MydotIdentity", CryptographyHelper.EncodeText(new DatabaseKeyProvider(CompanyFile.FileKeyData).GetEmailValue(user.Name), user.DecodedMydotIdentity));
            var userId = row.GetInt("RecordId").Value;
            Rows.DeleteWhere(Store, "UserRole", "UserId", userId);
            foreach (var roleId in user.RoleIds.Distinct())
            {
                var userRole = Rows.New(Store, "UserRole", false);
                userRole.Set("UserId", userId);
                userRole.Set("RoleId", roleId);
            }
        }

        protected override void DeleteRows(JObject row) => Rows.DeleteWhere(Store, "UserRole", "UserId", row.GetInt("RecordId").Value);

        private void SetActive(string userName, bool isActive)
        {
            lock (Store.SyncRoot)
            {
                var row = ObjectRows.FirstOrDefault(r => string.Equals(r.GetString("UserName"), userName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no user {userName}.");
                if (row.GetBool("IsInactive") == !isActive)
                    return;
                row.Set("IsInactive", !isActive);
                row.Set("ChangeCtr", ChangeCounters.Next());
                row.Set("LastModified", DateTime.Now);
                Store.Save();
            }
        }
    }
}
