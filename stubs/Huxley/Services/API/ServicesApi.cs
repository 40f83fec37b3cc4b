// Stand-in for Huxley's server API (SAPI) interfaces: the internal faces of a company file, its connection,
// file profile, accounts, categories, currencies, tax codes, preferences and settings that the adapter casts to.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.DataAccessLayer.Utilities;

namespace VALNEVIK.Huxley.Services.API.Core
{
    public interface ISAPICompanyFile
    {
        /// <summary>Logs the company file in with an existing login session.</summary>
        void SetLoginSession(ILoginSession loginSession);

        /// <summary>A new unit of work on the company file's rows; its SubmitChanges writes them to the file.</summary>
        IUnitOfWork GetNewUnitOfWork(bool isReadOnly);

        /// <summary>The company file's key, that its users' my.VALNEVIK identities are encoded with.</summary>
        byte[] FileKeyData { get; }
    }

    public interface ISAPIConnection
    {
        /// <summary>A new connection to the company file's data.</summary>
        CompanyFileConnection GetNewConnection();
    }
}

namespace VALNEVIK.Huxley.Services.API.Entities
{
    /// <summary>The company file's profile (the company file's FileProfile row).</summary>
    public interface ISAPIFileProfile
    {
        ComplianceRegion ComplianceRegion { get; }

        int FeatureSetMask { get; }
    }

    public interface IIntCompanyFile
    {
        Guid? LoginSessionId { get; }
    }

    /// <summary>A tax code with its UID (set before the first save to choose the new tax code's UID).</summary>
    public interface ISAPITaxCode : ITaxCode
    {
        Guid? UID { get; set; }
    }

    /// <summary>A card with its UID (set before the first save to choose the new card's UID).</summary>
    public interface ISAPICard : ICard
    {
        Guid? UID { get; set; }
    }

    /// <summary>An account with its UID (set before the first save to choose the new account's UID).</summary>
    public interface ISAPIAccount : IAccount
    {
        Guid? UID { get; set; }
    }

    public interface ISAPICategory : ICategory
    {
        Guid? UID { get; set; }
    }

    public interface ISAPICurrency : ICurrency
    {
        Guid? UID { get; set; }
    }

    /// <summary>A user as the user service loads and saves it.</summary>
    public interface ISAPIUser : IUser, VALNEVIK.Huxley.API.Core.IIdentifiedBy
    {
        bool IsAdvisor { get; }

        /// <summary>A system user: one that services log in as (the API's SystemUser).</summary>
        bool IsSystem { get; }

        bool IsActive { get; set; }

        /// <summary>The user's my.VALNEVIK identity (its e-mail address), stored encoded with the file's key.</summary>
        string DecodedMydotIdentity { get; set; }

        /// <summary>The record ids of the user's roles.</summary>
        new ICollection<int> RoleIds { get; }
    }

    public interface ISAPICompanyPreferences : ICompanyPreferences
    {
        /// <summary>True when saved transactions may be changed (false: they must be reversed).</summary>
        bool ChangeableTransactions { get; }

        /// <summary>Accounts are identified by free text (DisplayID) rather than by type and number.</summary>
        bool UseAlphaAccountIdentifier { get; }
    }

    /// <summary>The company's settings as the server API reads them.</summary>
    public interface ISAPICompanySettings : ICompanySettings
    {
    }
}

namespace VALNEVIK.Huxley.Services.API.EntityServices
{
    /// <summary>The server side of the user service.</summary>
    public interface ISAPIUserService
    {
        void DeleteSystemUser(int userId);
    }
}
