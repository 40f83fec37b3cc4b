// Stand-in for Huxley's core API: the application, a company file, its connection, and business objects.
using System;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Security.Licensing;

namespace VALNEVIK.Huxley.API.Core
{
    public interface IHuxleyConfigurationSettings
    {
        bool SqlExpressAllowed { get; }

        TimeSpan LoginSessionExpiryInterval { get; }

        /// <summary>True when a query's OData paging and filtering go into the company file query itself.</summary>
        bool ApplyODataPagingOnDbLevel { get; }

        /// <summary>The queue online (cloud) company files' e-mail requests go to, and its credentials.</summary>
        string OnlineEmailQueueName { get; }

        string OnlineEmailQueueCredentails { get; }
    }

    public interface IApplication
    {
        IHuxleyConfigurationSettings ConfigurationSettings { get; }

        /// <summary>The version of the application.</summary>
        Version Version { get; }

        /// <summary>A business service of the type working on the company file.</summary>
        T CreateService<T>(ICompanyFile companyFile);

        CompanyFileUsabilityResult CompanyFileCanBeUsed(ICompanyFile companyFile, int applicationFeatureSetMask);
    }

    public sealed class CompanyFileUsabilityResult
    {
        public CompanyFileUsabilityResult(int applicationFeatureSetMask, int companyFileFeatureSetMask)
        {
            ApplicationFeatureSetMask = applicationFeatureSetMask;
            CompanyFileFeatureSetMask = companyFileFeatureSetMask;
        }

        public int ApplicationFeatureSetMask { get; }

        public int CompanyFileFeatureSetMask { get; }

        /// <summary>Usable when the file needs no feature the application lacks.</summary>
        public bool IsUsable => (CompanyFileFeatureSetMask & ~ApplicationFeatureSetMask) == 0;
    }

    /// <summary>Where a company file lives: for a local file, the folder (DataSource) and the file name (Database).</summary>
    public interface IConnection
    {
        string DataSource { get; }

        string Database { get; }
    }

    public interface ICompanyFile : IDisposable
    {
        /// <summary>The company file's id (its data file GUID).</summary>
        Guid Id { get; }

        IApplication Application { get; }

        IConnection Connection { get; }

        IUser CurrentUser { get; }

        ILicence Licence { get; }

        IProductProfile ProductProfile { get; }

        /// <summary>The company file's accounting properties (its AccountingProperty row).</summary>
        IAccountingProperties AccountingProperties { get; }

        /// <summary>Whether the company file is hosted online (in the cloud) rather than a local file.</summary>
        bool IsOnlineFile { get; }

        /// <summary>The id of an online company file's data in the cloud; null for a local file.</summary>
        Guid? CloudDataFileGuid { get; }

        /// <summary>The company's details (the CompanyInfo row); null when the company file has none.</summary>
        ICompany Company { get; }

        bool Login(string userName, string password);

        bool Login(string myDotUserName);

        bool LoginSystemUser(string userName);

        bool LoginTpaUser(string userName, string password);
    }

    public interface IBusinessObject
    {
        /// <summary>The record id (RecordId of the object's row); 0 until the object is saved.</summary>
        int Id { get; }

        /// <summary>The row version: changes on every save.</summary>
        byte[] ChangeCtr { get; set; }
    }

    /// <summary>A yes or no kept as a digit (0 or 1) in the company file.</summary>
    public enum Digit2Boolean
    {
        False = 0,
        True = 1
    }

    public interface IAggregateRoot : IBusinessObject
    {
        /// <summary>True until the object is saved.</summary>
        bool IsNew { get; }
    }

    /// <summary>A business object identified by its UID (the Uid of its row; null until saved).</summary>
    public interface IIdentifiedBy
    {
        Guid? UID { get; }
    }

    /// <summary>A session of work on the company file's data.</summary>
    public interface IDataSession
    {
    }
}
