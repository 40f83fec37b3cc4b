// Stand-in for Huxley's cloud company file (a company file hosted in SQL Azure): it cannot be opened here.
using System;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.CloudContext
{
    public class CloudCompanyFile : ICompanyFile
    {
        private const string Unavailable = "Cloud company files cannot be opened here; only local JSON company files can.";

        public CloudCompanyFile(IApplication application, IConnection connection, ISAPIFileProfile fileProfile, Guid dataFileGuid,
            IIocContainer iocContainer, Guid? userAuthenticationId = null)
        {
            throw new NotSupportedException(Unavailable);
        }

        public Guid Id => throw new NotSupportedException(Unavailable);

        public IApplication Application => throw new NotSupportedException(Unavailable);

        public IConnection Connection => throw new NotSupportedException(Unavailable);

        public IUser CurrentUser => throw new NotSupportedException(Unavailable);

        public ILicence Licence => throw new NotSupportedException(Unavailable);

        public IProductProfile ProductProfile => throw new NotSupportedException(Unavailable);

        public IAccountingProperties AccountingProperties => throw new NotSupportedException(Unavailable);

        public bool IsOnlineFile => true;

        public Guid? CloudDataFileGuid => throw new NotSupportedException(Unavailable);

        public ICompany Company => throw new NotSupportedException(Unavailable);

        public bool Login(string userName, string password) => throw new NotSupportedException(Unavailable);

        public bool Login(string myDotUserName) => throw new NotSupportedException(Unavailable);

        public bool LoginSystemUser(string userName) => throw new NotSupportedException(Unavailable);

        public bool LoginTpaUser(string userName, string password) => throw new NotSupportedException(Unavailable);

        public void Dispose()
        {
        }
    }
}
