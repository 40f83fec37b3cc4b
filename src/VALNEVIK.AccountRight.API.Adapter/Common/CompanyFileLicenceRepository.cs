/*
 * Answers licence questions about a company file by first requiring that it is the concrete
 * ApiCompanyFile type, then reading the Licence on its CompanyFile.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.Utilities;
using Extensions = VALNEVIK.Huxley.API.Security.Licensing.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class CompanyFileLicenceRepository : ICompanyFileLicenceRepository<IApiCompanyFile>
    {
        public bool IsReadOnly(IApiCompanyFile companyFile)
        {
            var licence = GetValidAccountRightCompanyFile(companyFile).CompanyFile.Licence;

            // Read-only when the status says so or the next check date has passed in the client's
            // date: a check date of yesterday gives a negative gap and true, while today gives
            // zero and false.
            return licence.ReadOnlyStatus.IsReadOnly() || licence.NextCheckDate.Date - DateUtility.TodayForClient() < TimeSpan.Zero;
        }

        public string GetSerialNumber(IApiCompanyFile companyFile)
        {
            return GetValidAccountRightCompanyFile(companyFile).CompanyFile.Licence.SerialNumber;
        }

        private ApiCompanyFile GetValidAccountRightCompanyFile(IApiCompanyFile companyFile)
        {
            // A null file throws ArgumentNullException; a file of any other implementation throws
            // ArgumentException.
            if (companyFile == null)
            {
                throw new ArgumentNullException();
            }

            var accountRightCompanyFile = companyFile as ApiCompanyFile;
            if (accountRightCompanyFile == null)
            {
                throw new ArgumentException($"{nameof(companyFile)} is not {nameof(ApiCompanyFile)}");
            }

            return accountRightCompanyFile;
        }
    }
}
