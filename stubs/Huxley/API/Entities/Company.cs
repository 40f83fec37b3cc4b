// Stand-in for Huxley's company-level business objects: users, role entitlements, login sessions, preferences, settings.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IUser
    {
        int Id { get; }

        string Name { get; }

        IEnumerable<int> RoleIds { get; }
    }

    public interface IRoleEntitlement
    {
        string SystemEntitlement { get; }

        bool IsReadOnly { get; }
    }

    public interface ILoginSession
    {
        Guid SessionId { get; }

        int UserId { get; }

        string UserName { get; }
    }

    public interface ICompanyPreferences
    {
    }

    public interface ICompanySettings
    {
    }
}
