// Stand-in for Huxley's company services: role entitlements, company preferences and settings, read
// from the company file's rows (see CompanyFile.cs for the row layouts). The preferences are the CompanyPreference row
//   {RecordId, ChangeCtr, UseMultiCurrency, UseAlphaAccountIdentifier, ChangeableTransactions (false: transactions must be
//   reversed, not changed), UseHybridLayout (item invoices can have service lines), IncludeInvoiceNumberInEmail,
//   IncludeInvoiceQuoteNumberInEmail, ...}
//   (the adapter's queries read its other fields).
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Constants;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>The company's details: the CompanyInfo row {RecordId, ChangeCtr, CompanyName, Address, ...}.</summary>
    internal sealed class CompanyService : ICompanyService
    {
        private readonly CompanyFile _companyFile;

        public CompanyService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public ICompany GetCompanyById(int id)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = Rows.ById(_companyFile.Store, "CompanyInfo", id);
                return row == null ? null : new Company(id, row.GetBytes("ChangeCtr"), row.GetString("CompanyName"), row.GetString("Address"));
            }
        }

        /// <summary>The company's details: the company file's (first) CompanyInfo row; null when it has none.</summary>
        public ICompany GetCompany()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("CompanyInfo").FirstOrDefault();
                return row == null ? null : new Company(row.GetInt("RecordId") ?? 0, row.GetBytes("ChangeCtr"), row.GetString("CompanyName"), row.GetString("Address"));
            }
        }

        private sealed class Company : ICompany
        {
            public Company(int id, byte[] changeCtr, string companyName, string address)
            {
                Id = id;
                ChangeCtr = changeCtr;
                CompanyName = companyName;
                Address = address;
            }

            public int Id { get; }

            public byte[] ChangeCtr { get; set; }

            public string CompanyName { get; }

            public string Address { get; }
        }
    }

    internal sealed class RoleService : IRoleService
    {
        private readonly CompanyFile _companyFile;

        public RoleService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        /// <summary>The RoleEntitlement rows of the roles.</summary>
        public IEnumerable<IRoleEntitlement> GetEntitlementsForRoles(IEnumerable<int> roleIds)
        {
            var roles = new HashSet<int>(roleIds ?? Enumerable.Empty<int>());
            lock (_companyFile.Store.SyncRoot)
            {
                return _companyFile.Store.Rows("RoleEntitlement")
                    .Where(r => r.GetInt("RoleId") is int roleId && roles.Contains(roleId))
                    .Select(r => (IRoleEntitlement)new RoleEntitlement(r.GetString("SystemEntitlement"), r.GetBool("IsReadOnly")))
                    .ToList();
            }
        }

        private sealed class RoleEntitlement : IRoleEntitlement
        {
            public RoleEntitlement(string systemEntitlement, bool isReadOnly)
            {
                SystemEntitlement = systemEntitlement;
                IsReadOnly = isReadOnly;
            }

            public string SystemEntitlement { get; }

            public bool IsReadOnly { get; }
        }
    }

    internal sealed class CompanyPreferencesService : ICompanyPreferencesService
    {
        private readonly CompanyFile _companyFile;

        public CompanyPreferencesService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        /// <summary>The CompanyPreference row's preferences (no row: none of them set).</summary>
        public ICompanyPreferences GetPreferences()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("CompanyPreference").FirstOrDefault();
                return new CompanyPreferences
                {
                    Id = row?.GetInt("RecordId") ?? 0,
                    ChangeCtr = row?.GetBytes("ChangeCtr"),
                    UseMultiCurrency = row?.GetBool("UseMultiCurrency") ?? false,
                    UseAlphaAccountIdentifier = row?.GetBool("UseAlphaAccountIdentifier") ?? false,
                    ChangeableTransactions = row?.GetBool("ChangeableTransactions") ?? false,
                    UseHybridLayout = row?.GetBool("UseHybridLayout") ?? false,
                    IncludeInvoiceNumberInEmail = row?.GetBool("IncludeInvoiceNumberInEmail") ?? false,
                    IncludeInvoiceQuoteNumberInEmail = row?.GetBool("IncludeInvoiceQuoteNumberInEmail") ?? false
                };
            }
        }

        private sealed class CompanyPreferences : ISAPICompanyPreferences, IIntCompanyPreferences
        {
            public int Id { get; set; }

            public byte[] ChangeCtr { get; set; }

            public bool UseMultiCurrency { get; set; }

            public bool UseAlphaAccountIdentifier { get; set; }

            public bool ChangeableTransactions { get; set; }

            public bool UseHybridLayout { get; set; }

            public bool IncludeInvoiceNumberInEmail { get; set; }

            public bool IncludeInvoiceQuoteNumberInEmail { get; set; }
        }
    }

    internal sealed class CompanySettingsService : ICompanySettingsService
    {
        private readonly CompanyFile _companyFile;

        public CompanySettingsService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        /// <summary>
        /// The local currency is the Currency row marked IsLocalCurrency; without one, the region's currency. The other
        /// settings are the CompanySetting row's (none: sale layout 0, ARL forms included).
        /// </summary>
        public ICompanySettings GetSettings()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var code = CurrencyService.CodeOf(_companyFile.Store.Rows("Currency").FirstOrDefault(r => r.GetBool("IsLocalCurrency")));
                if (string.IsNullOrWhiteSpace(code))
                    code = _companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ ? CurrencyCodes.NewZealand : CurrencyCodes.Australia;
                var row = _companyFile.Store.Rows("CompanySetting").FirstOrDefault();
                return new CompanySettings(new CurrencyFormat(code), row?.GetInt("DefaultSaleLayout") ?? 0, row?.GetBool("ExcludeARLForms") ?? false);
            }
        }

        private sealed class CompanySettings : ISAPICompanySettings, IIntCompanySettings
        {
            public CompanySettings(ICurrencyFormat localCurrencyFormat, FormLayout defaultSaleLayout, bool excludeArlForms)
            {
                LocalCurrencyFormat = localCurrencyFormat;
                DefaultSaleLayout = defaultSaleLayout;
                ExcludeARLForms = excludeArlForms;
            }

            public ICurrencyFormat LocalCurrencyFormat { get; }

            public FormLayout DefaultSaleLayout { get; }

            public bool ExcludeARLForms { get; }
        }

        private sealed class CurrencyFormat : ICurrencyFormat
        {
            public CurrencyFormat(string currencyCode)
            {
                CurrencyCode = currencyCode;
            }

            public string CurrencyCode { get; }
        }
    }
}
