// Stand-in for Huxley's report services and the rows of its reports (the presentation layer's balance sheet, profit and
// loss, GST summary, NZ GST return and payroll category summary); BusinessLayer/Services/ReportServices.cs works them
// out from the company file's rows.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Accounts;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Payroll;

namespace VALNEVIK.Huxley.API.Enums
{
    /// <summary>
    /// Whether a report counts the transactions of the 13th period (the year-end adjustments): None, Month and IgnoreAdjust
    /// leave them out; Included, Year and IncludeAdjust count them.
    /// </summary>
    public enum Period13Options
    {
        None,
        Included,
        Month,
        Year,
        IgnoreAdjust,
        IncludeAdjust
    }

    public enum ReportingPeriod
    {
        ThisPayrollYear,
        LastPayrollYear
    }

    /// <summary>How often a New Zealand company files GST returns.</summary>
    public enum NZGSTReportingPeriod
    {
        Monthly = 1,
        Bimonthly = 2,
        SixMonthly = 6
    }

    /// <summary>The New Zealand GST basis: invoice, payments (cash), or hybrid (sales on invoice, purchases on payments).</summary>
    public enum NZGSTAccountingBasis
    {
        Invoice,
        Cash,
        Hybrid
    }
}

namespace VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Accounts
{
    /// <summary>An account's line of an accounts report.</summary>
    public interface IRptAccountLine
    {
        Guid? Uid { get; }

        string Identifier { get; }

        string AccountName { get; }

        AccountType AccountType { get; }

        bool IsHeader { get; }

        decimal Balance { get; }
    }

    public interface IRptBalanceSheet : IRptAccountLine
    {
    }

    public interface IRptProfitAndLossAccrual : IRptAccountLine
    {
    }
}

namespace VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax
{
    /// <summary>The sales, purchases and tax of one tax code.</summary>
    public interface IRptGSTSummary
    {
        Guid? TaxCodeUID { get; }

        string TaxCode { get; }

        decimal Rate { get; }

        decimal? SaleValue { get; }

        decimal? PurchaseValue { get; }

        decimal? TaxCollected { get; }

        decimal? TaxPaid { get; }
    }

    public interface INZGSTReturnOptions
    {
        int? GSTInputTaxAdjustmentAccountId { get; set; }

        int? GSTOutputTaxAdjustmentAccountId { get; set; }

        bool Is13PeriodIncluded { get; set; }

        DateTime LastReportingDate { get; set; }

        NZGSTAccountingBasis ReportingBasis { get; set; }

        NZGSTReportingPeriod ReportingFrequency { get; set; }
    }

    public interface INZGSTReturnOptionsService
    {
        INZGSTReturnOptions GetNewNZGSTReturnOptions();
    }

    /// <summary>The New Zealand GST return (form GST101A): the company and the boxes 5 to 15.</summary>
    public interface IRptNZGSTReturnForm
    {
        string CompanyName { get; }

        string CompanyAddress { get; }

        string CompanyPhone { get; }

        string CompanyGSTRegistrationNumber { get; }

        DateTime FromDate { get; }

        DateTime ToDate { get; }

        NZGSTAccountingBasis ReportingBasis { get; }

        decimal Box5 { get; }

        decimal Box6 { get; }

        decimal Box7 { get; }

        decimal Box8 { get; }

        decimal Box9 { get; }

        decimal Box10 { get; }

        decimal Box11 { get; }

        decimal Box12 { get; }

        decimal Box13 { get; }

        decimal Box14 { get; }

        decimal Box15 { get; }
    }
}

namespace VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Payroll
{
    public interface IRptPayrollCategory
    {
        Guid? UID { get; }

        int CategoryTypeId { get; }

        string CategoryDescription { get; }
    }

    /// <summary>What was paid under one payroll category in the report's period.</summary>
    public interface IRptRegisterDetail
    {
        IRptPayrollCategory PayrollCategory { get; }

        decimal Period1Amount { get; }

        decimal Period1Hours { get; }
    }
}

namespace VALNEVIK.Huxley.Presentation.API
{
    public interface IPresentationAccountsReportsService
    {
        IEnumerable<IRptBalanceSheet> GetBalanceSheetList(DateTime asOfDate, Period13Options period13Options);

        IEnumerable<IRptBalanceSheet> GetBalanceSheetCashList(DateTime asOfDate, Period13Options period13Options);
    }

    public interface IPresentationGstSalesTaxReportsService
    {
        IRptNZGSTReturnForm GetNZGSTReturnForm(INZGSTReturnOptions options);
    }
}

namespace VALNEVIK.Huxley.Presentation.API.Reporting
{
    public interface IPresentationSBEReportsService
    {
        IEnumerable<IRptProfitAndLossAccrual> GetProfitAndLossCash(DateTime startDate, DateTime endDate, Period13Options period13Options);
    }

    public interface IPresentationGstReportService
    {
        IEnumerable<IRptGSTSummary> GetGstSummaryAccrual(DateTime startDate, DateTime endDate, Period13Options period13Options);

        IEnumerable<IRptGSTSummary> GetGstSummaryCash(DateTime startDate, DateTime endDate, Period13Options period13Options);
    }

    public interface IPresentationPayrollService
    {
        IEnumerable<IRptRegisterDetail> GetPayrollCategorySummary(DateTime startDate, DateTime endDate, ReportingPeriod reportingPeriod);
    }
}

namespace VALNEVIK.Huxley.Report.API.Services
{
    public interface IRptResult<out T>
    {
        IEnumerable<T> Records { get; }
    }

    public interface IAccountsReportsService
    {
        IRptResult<IRptProfitAndLossAccrual> GetProfitAndLossAccrual(DateTime startDate, DateTime endDate, Period13Options period13Options);
    }
}
