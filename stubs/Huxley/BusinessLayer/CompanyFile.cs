// Stand-in for Huxley's company file: a JSON company file opened through CompanyFileStore, logged in from its users.
//
// Rows the stand-in reads besides the adapter's entities (plain names of its own):
//   "User":            {"RecordId": 1, "UserName": "Administrator", "Password": "", "IsInactive": false, "MydotIdentity": null, ...}
//                      and its roles "UserRole": {"UserId": 1, "RoleId": 1} (see UserService.cs); user names compare
//                      ignoring case, passwords exactly (a missing password is ""); an inactive user cannot log in
//   "RoleEntitlement": {"RoleId": 1, "SystemEntitlement": "Sales", "IsReadOnly": false}
//   "FileProfile":     {"ComplianceRegion": "AU", "FeatureSetMask": 0, "ProductCode": "AccRLiveStandard", "DataFileId": "<guid>"}
//                      (one row; no row: AU, mask 0, no product code; no DataFileId: the company file's id is empty)
//   "Licence":         {"SerialNumber": "...", "NextCheckDate": "2026-01-01"} (one row; the licence is never valid)
//   "CompanyPreference": {"UseMultiCurrency": false, "UseAlphaAccountIdentifier": false, ...} (one row; see CompanyServices.cs)
//   "Currency":        {"Code": "AUD", "IsLocalCurrency": true, ...}     (see CurrencyService.cs; "CurrencyCode" is read as Code)
//   "AccountingProperty": {"CurrentFiscalYear": 2027, "LastFiscalMonth": 6, "ConvertDate": "2026-07-01"} (one row)
//   "CompanySetting":  {"DefaultSaleLayout": 1, "ExcludeARLForms": false} (one row; see CompanyServices.cs)
//   "PaymentMethod":   {"RecordId": 1, "Description": "Cash"}             (see PaymentMethodService.cs)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer
{
    /// <summary>Resolves the services a company file uses.</summary>
    public interface IIocContainer
    {
        T Resolve<T>() where T : class;
    }

    public class CompanyFile : ICompanyFile, ISAPICompanyFile, IIntCompanyFile
    {
        private readonly ISAPIFileProfile _fileProfile;
        private bool _disposed;

        public CompanyFile(
            IApplication application,
            IConnection connection,
            IServiceContext serviceContext,
            IIocContainer iocContainer,
            ISAPIFileProfile fileProfile,
            string clientApplicationName,
            string clientApplicationVersion,
            UIAccessFlag uiAccessFlag,
            Guid? userAuthenticationId)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            ServiceContext = serviceContext;
            IocContainer = iocContainer;
            Store = CompanyFileStore.Open(Path.Combine(connection.DataSource, connection.Database));
            _fileProfile = fileProfile ?? new Repositories.FileProfileRepository().GetCompanyFileProfile(Store);
            ProductProfile = new ProductProfile(_fileProfile.ComplianceRegion, ReadProductCode(Store));
            Licence = new CompanyFileLicence(Store);
            lock (Store.SyncRoot)
                Id = Store.Rows("FileProfile").FirstOrDefault()?.GetGuid("DataFileId") ?? Guid.Empty;
            DataAccessLayer.Data.TlsDbConnectionCache.SetConnection(connection);
        }

        public Guid Id { get; }

        public IApplication Application { get; }

        public IConnection Connection { get; }

        public IServiceContext ServiceContext { get; }

        public IIocContainer IocContainer { get; }

        /// <summary>The rows of the company file.</summary>
        public CompanyFileStore Store { get; }

        public ISAPIFileProfile FileProfile => _fileProfile;

        /// <summary>The file's key: the bytes of its id.</summary>
        public byte[] FileKeyData => Id.ToByteArray();

        public IProductProfile ProductProfile { get; }

        public ILicence Licence { get; }

        /// <summary>The AccountingProperty row's properties, read when asked.</summary>
        public IAccountingProperties AccountingProperties
        {
            get
            {
                EnsureOpen();
                lock (Store.SyncRoot)
                {
                    var row = Store.Rows("AccountingProperty").FirstOrDefault()
                        ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, "The company file has no accounting properties.");
                    return new AccountingPropertiesValue(row.GetInt("CurrentFiscalYear") ?? 0, row.GetInt("LastFiscalMonth") ?? 0, row.GetDate("ConvertDate"));
                }
            }
        }

        /// <summary>An online company file is one whose profile names its data in the cloud.</summary>
        public bool IsOnlineFile => CloudDataFileGuid != null;

        /// <summary>The file's data in the cloud (FileProfile.CloudDataFileGuid); null for a local file.</summary>
        public Guid? CloudDataFileGuid
        {
            get
            {
                lock (Store.SyncRoot)
                    return Store.Rows("FileProfile").FirstOrDefault()?.GetGuid("CloudDataFileGuid");
            }
        }

        public ICompany Company
        {
            get
            {
                EnsureOpen();
                return new Services.CompanyService(this).GetCompany();
            }
        }

        public IUser CurrentUser { get; private set; }

        public Guid? LoginSessionId { get; private set; }

        public bool Login(string userName, string password)
        {
            var user = FindUser(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null || (user.Password ?? string.Empty) != (password ?? string.Empty))
                return false;
            StartSession(user);
            return true;
        }

        /// <summary>Logs in the user whose my.VALNEVIK identity is the name.</summary>
        public bool Login(string myDotUserName)
        {
            if (string.IsNullOrEmpty(myDotUserName))
                return false;
            var user = FindUser(u => string.Equals(u.DecodedMydotIdentity, myDotUserName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                return false;
            StartSession(user);
            return true;
        }

        public bool LoginSystemUser(string userName)
        {
            throw new HuxleySecurityException("System user (certificate) logins are not available with a local company file.");
        }

        /// <summary>A third-party application's user logs in with the user's name and password.</summary>
        public bool LoginTpaUser(string userName, string password) => Login(userName, password);

        public void SetLoginSession(ILoginSession loginSession)
        {
            if (loginSession == null)
                throw new ArgumentNullException(nameof(loginSession));
            var user = FindUser(u => u.Id == loginSession.UserId)
                ?? throw new HuxleySecurityException($"The user of login session {loginSession.SessionId} is no longer in the company file.");
            CurrentUser = user;
            LoginSessionId = loginSession.SessionId;
        }

        public IUnitOfWork GetNewUnitOfWork(bool isReadOnly)
        {
            EnsureOpen();
            return UnitOfWorkProvider.For(Store, isReadOnly);
        }

        public void Dispose()
        {
            _disposed = true;
        }

        internal void EnsureOpen()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(CompanyFile));
        }

        internal static CompanyFile Of(ICompanyFile companyFile)
        {
            if (companyFile is CompanyFile local)
            {
                local.EnsureOpen();
                return local;
            }
            throw new NotSupportedException("Only local company files can be worked on here.");
        }

        private void StartSession(Entities.User user)
        {
            CurrentUser = user;
            LoginSessionId = LoginSessions.Start(Store.FilePath, user.Id, user.Name);
        }

        private static ProductCode ReadProductCode(CompanyFileStore store)
        {
            lock (store.SyncRoot)
            {
                var text = store.Rows("FileProfile").FirstOrDefault()?.GetString("ProductCode");
                return string.IsNullOrWhiteSpace(text) ? default(ProductCode) : (ProductCode)Enum.Parse(typeof(ProductCode), text.Trim(), true);
            }
        }

        private Entities.User FindUser(Func<Entities.User, bool> match)
        {
            lock (Store.SyncRoot)
                return Store.Rows("User").Select(r => Services.UserService.Read(this, r)).FirstOrDefault(u => u.IsActive && match(u));
        }
    }

    internal sealed class ProductProfile : IProductProfile
    {
        public ProductProfile(ComplianceRegion complianceRegion, ProductCode productCode)
        {
            ComplianceRegion = complianceRegion;
            ProductCode = productCode;
        }

        public ComplianceRegion ComplianceRegion { get; }

        public ProductCode ProductCode { get; }
    }

    internal sealed class AccountingPropertiesValue : IAccountingProperties
    {
        public AccountingPropertiesValue(int currentFiscalYear, int lastFiscalMonth, DateTime? convertDate)
        {
            CurrentFiscalYear = currentFiscalYear;
            LastFiscalMonth = lastFiscalMonth;
            ConvertDate = convertDate;
        }

        public int CurrentFiscalYear { get; }

        public int LastFiscalMonth { get; }

        public DateTime? ConvertDate { get; }

        public DateTime StartOfFinancialYear => new DateTime(CurrentFiscalYear, LastFiscalMonth, 1).AddYears(-1).AddMonths(1);
    }

    /// <summary>The licence of a company file: the stand-in's licence is never valid, so the file is always read-only.</summary>
    internal sealed class CompanyFileLicence : ILicence
    {
        public CompanyFileLicence(CompanyFileStore store)
        {
            lock (store.SyncRoot)
            {
                var row = store.Rows("Licence").FirstOrDefault();
                SerialNumber = row?.GetString("SerialNumber") ?? string.Empty;
                NextCheckDate = row?.GetDate("NextCheckDate") ?? DateTime.MinValue;
                DataFileGuid = store.Rows("FileProfile").FirstOrDefault()?.GetGuid("DataFileId");
            }
        }

        public ReadOnlyStatus ReadOnlyStatus => ReadOnlyStatus.ReadOnlyNotActivated;

        public DateTime NextCheckDate { get; }

        public string SerialNumber { get; }

        public Guid? DataFileGuid { get; }
    }

    /// <summary>The login sessions of this process, by session id.</summary>
    internal static class LoginSessions
    {
        private static readonly Dictionary<Guid, Session> Sessions = new Dictionary<Guid, Session>();

        public static Guid Start(string filePath, int userId, string userName)
        {
            var session = new Session(Guid.NewGuid(), filePath, userId, userName);
            lock (Sessions)
                Sessions[session.SessionId] = session;
            return session.SessionId;
        }

        public static ILoginSession Find(string filePath, Guid sessionId, string userName)
        {
            lock (Sessions)
            {
                return Sessions.TryGetValue(sessionId, out var session)
                       && string.Equals(session.FilePath, filePath, StringComparison.OrdinalIgnoreCase)
                       && string.Equals(session.UserName, userName, StringComparison.OrdinalIgnoreCase)
                    ? session
                    : null;
            }
        }

        /// <summary>Marks the session as used now; false (and the session ends) when it was idle longer than the expiry.</summary>
        public static bool Touch(string filePath, Guid sessionId, TimeSpan expiry)
        {
            lock (Sessions)
            {
                if (!Sessions.TryGetValue(sessionId, out var session) || !string.Equals(session.FilePath, filePath, StringComparison.OrdinalIgnoreCase))
                    return false;
                var now = DateTime.UtcNow;
                if (expiry > TimeSpan.Zero && now - session.LastAccessed > expiry)
                {
                    Sessions.Remove(sessionId);
                    return false;
                }
                session.LastAccessed = now;
                return true;
            }
        }

        private sealed class Session : ILoginSession
        {
            public Session(Guid sessionId, string filePath, int userId, string userName)
            {
                SessionId = sessionId;
                FilePath = filePath;
                UserId = userId;
                UserName = userName;
                LastAccessed = DateTime.UtcNow;
            }

            public Guid SessionId { get; }

            public string FilePath { get; }

            public int UserId { get; }

            public string UserName { get; }

            public DateTime LastAccessed { get; set; }
        }
    }
}
