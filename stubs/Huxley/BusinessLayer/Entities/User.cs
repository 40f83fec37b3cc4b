// Stand-in for Huxley's user business object: a user of the company file (a User row) with the record ids of its roles.
using System.Collections.Generic;
using System.Security.Principal;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class User : BusinessObjectBase, ISAPIUser, IIdentity
    {
        public string Name { get; set; }

        public string Password { get; set; }

        public bool IsActive { get; set; } = true;

        public bool IsAdvisor { get; set; }

        public bool IsSystem { get; set; }

        public string DecodedMydotIdentity { get; set; }

        public ICollection<int> RoleIds { get; } = new List<int>();

        IEnumerable<int> IUser.RoleIds => RoleIds;

        string IIdentity.AuthenticationType => "CompanyFile";

        bool IIdentity.IsAuthenticated => Id != 0;
    }
}
