/*
 * Gathers the company file's preferences into sections, one nested class each, for system
 * settings, reports and forms, banking, sales, purchases and timesheets, beside the product level
 * and region. Email defaults form a tree: EmailDefaultsTemplateBase gives a subject and message,
 * EmailDefaultsTemplate adds IncludeNumberInSubject, and each sales or purchase document takes the
 * richer template while pay slips and payment summaries take the base one. Sales and purchase
 * terms mirror each other, with the sales side holding a few more fields.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The preferences of the company file; Timesheets is null when timesheets are not used.
    /// </summary>
    public class CompanyPreferences : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public CompanySystemPreferences System { get; set; }

        public CompanyReportsAndFormsPreferences ReportsAndForms { get; set; }

        public CompanyBankingPreferences Banking { get; set; }

        public CompanySalesPreferences Sales { get; set; }

        public CompanyPurchasesPreferences Purchases { get; set; }

        public CompanyTimesheetPreferences Timesheets { get; set; }

        public ProductLevelType ProductLevel { get; set; }

        /// <summary>
        /// The same enum as Company.Region.
        /// </summary>
        public ComplianceRegion ProductRegion { get; set; }
    }

    public class CompanySystemPreferences
    {
        /// <summary>
        /// Defaults to None, the enum's value 0.
        /// </summary>
        public CategoryTracking CategoryTracking { get; set; }

        /// <summary>
        /// Transactions dated before this date cannot be entered or changed; null when periods are not locked.
        /// </summary>
        public DateTime? LockPeriodPriorTo { get; set; }

        public bool TransactionsCannotBeChangedMustBeReversed { get; set; }

        public bool UseAlphaAccountIdentifier { get; set; }
    }

    public class CompanyReportsAndFormsPreferences
    {
        public bool ReportTaxablePayments { get; set; }

        public CompanyReportsAndFormsEmailDefaults EmailDefaults { get; set; }
    }

    public class CompanyReportsAndFormsEmailDefaults
    {
        /// <summary>
        /// The same type CompanyMeta.SendEmailProfile uses.
        /// </summary>
        public CompanySendEmailProfile CompanySendEmailProfile { get; set; }

        public EmailDefaultsSales Sales { get; set; }

        public EmailDefaultsPurchases Purchases { get; set; }

        /// <summary>
        /// Pay slips use the base template, so they carry no IncludeNumberInSubject flag.
        /// </summary>
        public EmailDefaultsTemplateBase PaySlips { get; set; }

        public EmailDefaultsPaymentSummaries PaymentSummaries { get; set; }
    }

    public class CompanySendEmailProfile
    {
        public bool OnlineEmailingEnabled { get; set; }

        public string FromName { get; set; }

        public string ReplyToEmail { get; set; }
    }

    public class EmailDefaultsTemplateBase
    {
        public string Subject { get; set; }

        public string Message { get; set; }
    }

    public class EmailDefaultsTemplate : EmailDefaultsTemplateBase
    {
        public bool IncludeNumberInSubject { get; set; }
    }

    public class EmailDefaultsSales
    {
        /// <summary>
        /// Sales has Invoice where purchases have Bill; both have Order and Quote.
        /// </summary>
        public EmailDefaultsTemplate Invoice { get; set; }

        public EmailDefaultsTemplate Order { get; set; }

        public EmailDefaultsTemplate Quote { get; set; }
    }

    public class EmailDefaultsPurchases
    {
        public EmailDefaultsTemplate Bill { get; set; }

        public EmailDefaultsTemplate Order { get; set; }

        public EmailDefaultsTemplate Quote { get; set; }
    }

    public class EmailDefaultsPaymentSummaries
    {
        public EmailDefaultsTemplateBase New { get; set; }

        public EmailDefaultsTemplateBase Amendment { get; set; }
    }

    public class CompanyBankingPreferences
    {
        public bool PreferToReceiveMoneyIntoUndepositedFunds { get; set; }
    }

    public class CompanySalesPreferences
    {
        public CompanySalesPreferencesTerms Terms { get; set; }
    }

    /// <summary>
    /// The default credit terms for customers; BalanceDueDate and DiscountDate are numbers of days.
    /// </summary>
    public class CompanySalesPreferencesTerms
    {
        public TermsPaymentType PaymentIsDue { get; set; }

        /// <summary>
        /// Both day counts are int, so an unset one reads as 0 days.
        /// </summary>
        public int DiscountDate { get; set; }

        public int BalanceDueDate { get; set; }

        public decimal DiscountForEarlyPayment { get; set; }

        /// <summary>
        /// Only the sales terms carry a late payment charge and a price level.
        /// </summary>
        public decimal MonthlyChargeForLatePayment { get; set; }

        public PriceLevel PriceLevel { get; set; }

        /// <summary>
        /// A non-nullable decimal, so an unset limit reads 0.
        /// </summary>
        public decimal CreditLimit { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        /// <summary>
        /// Purchase terms have UseSupplierTaxCode in its place.
        /// </summary>
        public bool UseCustomerTaxCode { get; set; }
    }

    public class CompanyPurchasesPreferences
    {
        public CompanyPurchasesPreferencesTerms Terms { get; set; }
    }

    /// <summary>
    /// The default credit terms for suppliers; BalanceDueDate and DiscountDate are numbers of days.
    /// </summary>
    public class CompanyPurchasesPreferencesTerms
    {
        public TermsPaymentType PaymentIsDue { get; set; }

        public int DiscountDate { get; set; }

        public int BalanceDueDate { get; set; }

        public decimal DiscountForEarlyPayment { get; set; }

        public decimal CreditLimit { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public bool UseSupplierTaxCode { get; set; }
    }

    public class CompanyTimesheetPreferences
    {
        public TimesheetPreferenceUsage UseTimesheetsFor { get; set; }

        /// <summary>
        /// A System.DayOfWeek, where Sunday is 0, so an unset value means Sunday.
        /// </summary>
        public DayOfWeek WeekStartsOn { get; set; }
    }
}
