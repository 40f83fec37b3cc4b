namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    using System;

    using VALNEVIK.AccountRight.API.Version2.Contracts;

    using Common;
    using Core.Interfaces;
    using Huxley.API.Configuration;
    using Huxley.API.Core;
    using Huxley.API.Entities;
    using Huxley.API.Services.Core;

    using ComplianceRegion = VALNEVIK.AccountRight.API.Version2.Contracts.ComplianceRegion;

    /// <summary>
    /// The company file helper.
    /// </summary>
    /// <remarks>18.1 Added</remarks>
    public static class CompanyFileHelper
    {
        /// <summary>
        /// Gets the Compliance Region name from the region id
        /// </summary>
        /// <param name="accountRightCompanyFile">The account right company file.</param>
        /// <returns>The name of the Compliance Region</returns>
        /// <exception cref="NotImplementedException">
        /// An compliance region should exist for a company file
        /// </exception>
        /// <remarks>18.1 Added</remarks>
        public static ComplianceRegion GetComplianceRegion(this ApiCompanyFile accountRightCompanyFile)
        {
            // Assumes CompanyFile and its ProductProfile are both set, since neither is checked
            // here.
            var complianceRegionId = accountRightCompanyFile.CompanyFile.ProductProfile.ComplianceRegion;
            return GetComplianceRegion(complianceRegionId);
        }

        /// <summary>
        /// Only AU and NZ are mapped. Any other region throws NotImplementedException rather than
        /// falling back to a default, so a new region needs a case here before callers can use it.
        /// </summary>
        public static ComplianceRegion GetComplianceRegion(this Huxley.API.Configuration.ComplianceRegion region)
        {
            switch (region)
            {
                case Huxley.API.Configuration.ComplianceRegion.AU:
                    return ComplianceRegion.AU;

                case Huxley.API.Configuration.ComplianceRegion.NZ:
                    return ComplianceRegion.NZ;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the Product level given an API Company File
        /// </summary>
        /// <param name="apiCompanyFile">ApiCompanyFile</param>
        /// <returns>ProductLevel</returns>
        /// <remarks>v2.37.0 Added</remarks>
        public static ProductLevelType GetProductLevel(this ApiCompanyFile apiCompanyFile)
        {
            // Unlike the compliance region mapping, an unrecognised product code does not throw.
            // It maps to ProductLevelType.Unknown, so callers must handle Unknown explicitly.
            switch (apiCompanyFile.CompanyFile.ProductProfile.ProductCode)
            {
                case ProductCode.AccRLivePractice:
                    return ProductLevelType.Practice;
                case ProductCode.AccRLiveAccountant:
                    return ProductLevelType.Accountant;
                case ProductCode.AccRLiveBasic:
                    return ProductLevelType.Basic;
                case ProductCode.AccRLiveStandard:
                    return ProductLevelType.Standard;
                default:
                    return ProductLevelType.Unknown;
            }
        }

        /// <summary>
        /// Returns the preferences from the company file.
        /// </summary>
        /// <param name="companyFile"></param>
        /// <returns>CompanyPreferences</returns>
        public static IIntCompanyPreferences GetPreferences(this ApiCompanyFile companyFile)
        {
            // The cast assumes the preferences service returns an IIntCompanyPreferences. Any
            // other implementation fails here with InvalidCastException instead of returning null.
            return (IIntCompanyPreferences)companyFile.CreateService<ICompanyPreferencesService>().GetPreferences();
        }

        /// <summary>
        /// Returns the accounting settings from the company file.
        /// </summary>
        /// <param name="companyFile"></param>
        /// <returns>IAccountingProperties</returns>
        public static IAccountingProperties GetAccountingProperties(this ApiCompanyFile companyFile)
        {
            // Returned directly from the company file, not through a service as the preferences
            // above are.
            return companyFile.CompanyFile.AccountingProperties;
        }
    }
}
