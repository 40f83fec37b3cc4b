// Stand-in for Huxley's company-level business objects: users, role entitlements, login sessions, the company,
// preferences, settings and accounting properties.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>A user of the company file (a User row); the user's roles are its UserRole rows.</summary>
    public interface IUser : IAggregateRoot
    {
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

    /// <summary>The company's details (the CompanyInfo row).</summary>
    public interface ICompany : IBusinessObject
    {
        string CompanyName { get; }

        /// <summary>The company's address, its lines separated by CR LF.</summary>
        string Address { get; }
    }

    /// <summary>The company's preferences (the CompanyPreference row).</summary>
    public interface ICompanyPreferences : IBusinessObject
    {
        /// <summary>Item invoices can have service lines (the hybrid layout).</summary>
        bool UseHybridLayout { get; }
    }

    public interface IIntCompanyPreferences
    {
        bool UseMultiCurrency { get; }

        /// <summary>Accounts are identified by free text (DisplayID) rather than by type and number.</summary>
        bool UseAlphaAccountIdentifier { get; }

        /// <summary>The subject of an emailed invoice includes its number.</summary>
        bool IncludeInvoiceNumberInEmail { get; }

        /// <summary>The subject of an emailed quote includes its number.</summary>
        bool IncludeInvoiceQuoteNumberInEmail { get; }

        /// <summary>Item invoices (and quotes) can have service lines (the hybrid layout).</summary>
        bool UseHybridLayout { get; }
    }

    public interface ICompanySettings
    {
        /// <summary>True when the file's form templates leave out the AccountRight Live (ARL) forms.</summary>
        bool ExcludeARLForms { get; }
    }

    /// <summary>The company settings the adapter reads (CompanySettingsService).</summary>
    public interface IIntCompanySettings
    {
        ICurrencyFormat LocalCurrencyFormat { get; }

        /// <summary>The sale layout new customers get.</summary>
        FormLayout DefaultSaleLayout { get; }

        /// <summary>True when the file's form templates leave out the AccountRight Live (ARL) forms.</summary>
        bool ExcludeARLForms { get; }
    }
}

namespace VALNEVIK.Huxley.API.Core
{
    /// <summary>The company file's accounting properties (the AccountingProperty row).</summary>
    public interface IAccountingProperties
    {
        int CurrentFiscalYear { get; }

        int LastFiscalMonth { get; }

        DateTime? ConvertDate { get; }

        /// <summary>The first day of the current financial year (the month after its last month, a year before).</summary>
        DateTime StartOfFinancialYear { get; }
    }
}
