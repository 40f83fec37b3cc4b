// Stand-in for Huxley's report services, working the reports out plainly from the company file's rows:
//   accounts reports  JournalTransaction {RecordId, DateOccurred, Is13Period, BusinessEventId} and its JournalLine rows
//                     {JournalTransactionRecordId, AccountRecordId, Amount, IsCredit}, by Account {RecordId, Uid, Identifier,
//                     AccountName, AcctType, IsHeader, ParentPtr}. A balance is the sum of the account's journal lines, a
//                     debit adding to an asset, cost of sales, expense or other expense account and taking from the others;
//                     a header account's is the sum of the accounts below it. The balance sheet's linked current earnings
//                     account (CompanyDefaultAccount AccountIndex 6) also holds the profit (income less expenses) to the date.
//   GST reports       TaxTransaction {BusinessEventLineId, TaxCodeId, IsCollected} with its TaxTransactionComponent amounts,
//                     the BusinessEventLine's Amount (tax exclusive) and its BusinessEvent's DateOccurred; TaxCode {Uid, Code,
//                     Rate}. The NZ return's boxes follow form GST101A (GST is 3/23 of a tax inclusive amount); its
//                     adjustments are the movements of the adjustment accounts in the period; the company is CompanyInfo
//                     {CompanyName, Address, Phone, Abn (the GST number)}.
//   payroll           PayrollCategory {RecordId, Uid, Type, Description} and PayLine {RecordId, BusinessEventId (the pay),
//                     EmployeeId (Card.RecordId), PayrollCategoryId, PayDate, Hours, Amount}, a line of an employee's pay.
// On the cash (payments) basis a sale's or purchase's (BusinessEvent Type 6 or 7) journal lines and tax count in the share
// of it paid ((AppliedAmount - AllocatedAmount) / (CachedAmount + CachedTaxAmount)); other transactions count in full.
// The 13th period's (year-end adjustment) transactions count only when the report asks for them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.Reporting;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Accounts;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Payroll;
using VALNEVIK.Huxley.Report.API.Services;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class ReportServices : IPresentationAccountsReportsService, IPresentationSBEReportsService, IAccountsReportsService,
        IPresentationGstReportService, IPresentationGstSalesTaxReportsService, INZGSTReturnOptionsService, IPresentationPayrollService
    {
        private static readonly AccountType[] BalanceSheetTypes = { AccountType.Asset, AccountType.Liability, AccountType.Equity };
        private static readonly AccountType[] ProfitAndLossTypes = { AccountType.Income, AccountType.CostOfSales, AccountType.Expense, AccountType.OtherIncome, AccountType.OtherExpense };
        private static readonly AccountType[] DebitTypes = { AccountType.Asset, AccountType.CostOfSales, AccountType.Expense, AccountType.OtherExpense };

        private readonly CompanyFile _companyFile;

        public ReportServices(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        private CompanyFileStore Store => _companyFile.Store;

        public IEnumerable<IRptBalanceSheet> GetBalanceSheetList(DateTime asOfDate, Period13Options period13Options)
            => BalanceSheet(asOfDate, period13Options, false);

        public IEnumerable<IRptBalanceSheet> GetBalanceSheetCashList(DateTime asOfDate, Period13Options period13Options)
            => BalanceSheet(asOfDate, period13Options, true);

        public IRptResult<IRptProfitAndLossAccrual> GetProfitAndLossAccrual(DateTime startDate, DateTime endDate, Period13Options period13Options)
            => new RptResult<IRptProfitAndLossAccrual>(ProfitAndLoss(startDate, endDate, period13Options, false));

        public IEnumerable<IRptProfitAndLossAccrual> GetProfitAndLossCash(DateTime startDate, DateTime endDate, Period13Options period13Options)
            => ProfitAndLoss(startDate, endDate, period13Options, true);

        public IEnumerable<IRptGSTSummary> GetGstSummaryAccrual(DateTime startDate, DateTime endDate, Period13Options period13Options)
            => GstSummary(startDate, endDate, period13Options, false);

        public IEnumerable<IRptGSTSummary> GetGstSummaryCash(DateTime startDate, DateTime endDate, Period13Options period13Options)
            => GstSummary(startDate, endDate, period13Options, true);

        public INZGSTReturnOptions GetNewNZGSTReturnOptions()
            => new NZGSTReturnOptions { LastReportingDate = DateTime.Today, ReportingFrequency = NZGSTReportingPeriod.Bimonthly };

        public IRptNZGSTReturnForm GetNZGSTReturnForm(INZGSTReturnOptions options)
        {
            var lastMonth = new DateTime(options.LastReportingDate.Year, options.LastReportingDate.Month, 1);
            var from = lastMonth.AddMonths(1 - (int)options.ReportingFrequency);
            var to = lastMonth.AddMonths(1).AddDays(-1);
            CheckReturnPeriod(from, to);
            lock (Store.SyncRoot)
            {
                var sales = options.ReportingBasis != NZGSTAccountingBasis.Cash;
                var purchases = options.ReportingBasis == NZGSTAccountingBasis.Invoice;
                var taxLines = TaxLines(from, to, options.Is13PeriodIncluded, false).ToList();
                var box5 = taxLines.Where(t => t.IsCollected).Sum(t => (t.Amount + t.Tax) * (sales ? 1m : t.Share));
                var box6 = taxLines.Where(t => t.IsCollected && t.Rate == 0m).Sum(t => t.Amount * (sales ? 1m : t.Share));
                var box11 = taxLines.Where(t => !t.IsCollected).Sum(t => (t.Amount + t.Tax) * (purchases ? 1m : t.Share));
                var debits = Debits(from, to, options.Is13PeriodIncluded, false);
                var box9 = -debits.Where(d => d.Key == options.GSTOutputTaxAdjustmentAccountId).Sum(d => d.Value);
                var box13 = debits.Where(d => d.Key == options.GSTInputTaxAdjustmentAccountId).Sum(d => d.Value);
                var company = Store.Rows("CompanyInfo").FirstOrDefault();
                var form = new NZGSTReturnForm
                {
                    CompanyName = company?.GetString("CompanyName"), CompanyAddress = company?.GetString("Address"),
                    CompanyPhone = company?.GetString("Phone"), CompanyGSTRegistrationNumber = company?.GetString("Abn"),
                    FromDate = from, ToDate = to, ReportingBasis = options.ReportingBasis,
                    Box5 = EventRows.Round(box5), Box6 = EventRows.Round(box6), Box9 = EventRows.Round(box9),
                    Box11 = EventRows.Round(box11), Box13 = EventRows.Round(box13)
                };
                form.Box7 = form.Box5 - form.Box6;
                form.Box8 = EventRows.Round(form.Box7 * 3m / 23m);
                form.Box10 = form.Box8 + form.Box9;
                form.Box12 = EventRows.Round(form.Box11 * 3m / 23m);
                form.Box14 = form.Box12 + form.Box13;
                form.Box15 = form.Box10 - form.Box14;
                return form;
            }
        }

        public IEnumerable<IRptRegisterDetail> GetPayrollCategorySummary(DateTime startDate, DateTime endDate, ReportingPeriod reportingPeriod)
        {
            lock (Store.SyncRoot)
            {
                return Store.Rows("PayLine")
                    .Where(l => l.GetDate("PayDate") is DateTime date && date >= startDate && date <= endDate)
                    .GroupBy(l => l.GetInt("PayrollCategoryId") ?? 0)
                    .Select(g => (Category: Rows.ById(Store, "PayrollCategory", g.Key), Lines: g))
                    .Where(g => g.Category != null)
                    .OrderBy(g => g.Category.GetString("Description"))
                    .Select(g => (IRptRegisterDetail)new RegisterDetail
                    {
                        PayrollCategory = new PayrollCategory
                        {
                            UID = g.Category.GetGuid("Uid"), CategoryTypeId = g.Category.GetInt("Type") ?? 0, CategoryDescription = g.Category.GetString("Description")
                        },
                        Period1Amount = g.Lines.Sum(l => l.GetDecimal("Amount")),
                        Period1Hours = g.Lines.Sum(l => l.GetDecimal("Hours"))
                    })
                    .ToList();
            }
        }

        private static bool Counts13Period(Period13Options options)
            => options == Period13Options.Included || options == Period13Options.Year || options == Period13Options.IncludeAdjust;

        private List<AccountLine> BalanceSheet(DateTime asOfDate, Period13Options period13Options, bool cash)
        {
            lock (Store.SyncRoot)
            {
                var debits = Debits(DateTime.MinValue, asOfDate, Counts13Period(period13Options), cash);
                var profit = -debits.Where(d => ProfitAndLossTypes.Contains(TypeOf(d.Key))).Sum(d => d.Value);
                var earnings = Store.Rows("CompanyDefaultAccount")
                    .FirstOrDefault(r => r.GetInt("AccountIndex") == (int)DefaultAccountSettingType.CurrentEarningsAccount)?.GetInt("AccountRecordId");
                if (earnings != null)
                    debits[earnings.Value] = (debits.TryGetValue(earnings.Value, out var own) ? own : 0m) - profit;
                return AccountLines(BalanceSheetTypes, debits);
            }
        }

        private List<AccountLine> ProfitAndLoss(DateTime startDate, DateTime endDate, Period13Options period13Options, bool cash)
        {
            lock (Store.SyncRoot)
                return AccountLines(ProfitAndLossTypes, Debits(startDate, endDate, Counts13Period(period13Options), cash));
        }

        private List<IRptGSTSummary> GstSummary(DateTime startDate, DateTime endDate, Period13Options period13Options, bool cash)
        {
            lock (Store.SyncRoot)
            {
                return TaxLines(startDate, endDate, Counts13Period(period13Options), cash)
                    .GroupBy(t => t.TaxCode)
                    .Select(g => (IRptGSTSummary)new GstSummaryLine
                    {
                        TaxCodeUID = g.Key.GetGuid("Uid"), TaxCode = g.Key.GetString("Code"), Rate = g.Key.GetDecimal("Rate"),
                        SaleValue = g.Where(t => t.IsCollected).Sum(t => t.Amount * t.Share),
                        TaxCollected = g.Where(t => t.IsCollected).Sum(t => t.Tax * t.Share),
                        PurchaseValue = g.Where(t => !t.IsCollected).Sum(t => t.Amount * t.Share),
                        TaxPaid = g.Where(t => !t.IsCollected).Sum(t => t.Tax * t.Share)
                    })
                    .ToList();
            }
        }

        private void CheckReturnPeriod(DateTime from, DateTime to)
        {
            var properties = _companyFile.AccountingProperties;
            var lastMonth = properties.LastFiscalMonth == 0 ? 12 : properties.LastFiscalMonth;
            var endOfCurrentYear = new DateTime(properties.CurrentFiscalYear, lastMonth, 1).AddMonths(1).AddDays(-1);
            var errors = new ValidationErrors(null);
            if (to > endOfCurrentYear)
                errors.Add(ValidationCodes.LastMonthInReportPeriodOutOfRange, "LastReportingDate", "The last month of the period is after the current financial year.");
            if (properties.ConvertDate != null && from < properties.ConvertDate.Value)
                errors.Add(ValidationCodes.YouCannotReportGSTTransactionInTheCompanyBefore, "LastReportingDate", "The period starts before the conversion date.");
            errors.ThrowIfAny();
        }

        /// <summary>The debits less credits of each account's journal lines in the period.</summary>
        private Dictionary<int, decimal> Debits(DateTime from, DateTime to, bool with13Period, bool cash)
        {
            var debits = new Dictionary<int, decimal>();
            foreach (var transaction in Store.Rows("JournalTransaction"))
            {
                if (!(transaction.GetDate("DateOccurred") is DateTime date) || date < from || date > to || transaction.GetBool("Is13Period") && !with13Period)
                    continue;
                var share = cash ? PaidShare(Rows.ById(Store, "BusinessEvent", transaction.GetInt("BusinessEventId"))) : 1m;
                foreach (var line in Rows.Where(Store, "JournalLine", "JournalTransactionRecordId", transaction.GetInt("RecordId") ?? 0))
                {
                    var accountId = line.GetInt("AccountRecordId") ?? 0;
                    debits[accountId] = (debits.TryGetValue(accountId, out var sum) ? sum : 0m) + (line.GetBool("IsCredit") ? -1m : 1m) * line.GetDecimal("Amount") * share;
                }
            }
            return debits;
        }

        /// <summary>The accounts of the types with their balances (a header's is the sum of the accounts below it).</summary>
        private List<AccountLine> AccountLines(AccountType[] types, IDictionary<int, decimal> debits)
        {
            var accounts = Store.Rows("Account").Where(a => types.Contains((AccountType)(a.GetInt("AcctType") ?? 0))).ToList();
            decimal Balance(JObject account)
            {
                var id = account.GetInt("RecordId") ?? 0;
                if (account.GetBool("IsHeader"))
                    return accounts.Where(a => a.GetInt("ParentPtr") == id).Sum(Balance);
                var debit = debits.TryGetValue(id, out var value) ? value : 0m;
                return DebitTypes.Contains((AccountType)(account.GetInt("AcctType") ?? 0)) ? debit : -debit;
            }
            return accounts.Select(a => new AccountLine
            {
                Uid = a.GetGuid("Uid"), Identifier = a.GetString("Identifier"), AccountName = a.GetString("AccountName"),
                AccountType = (AccountType)(a.GetInt("AcctType") ?? 0), IsHeader = a.GetBool("IsHeader"), Balance = Balance(a)
            }).ToList();
        }

        private AccountType TypeOf(int accountId) => (AccountType)(Rows.ById(Store, "Account", accountId)?.GetInt("AcctType") ?? 0);

        /// <summary>The tax rows of the events dated in the period, with their line's amount and the share of the event paid.</summary>
        private IEnumerable<TaxLine> TaxLines(DateTime from, DateTime to, bool with13Period, bool cash)
        {
            foreach (var tax in Store.Rows("TaxTransaction"))
            {
                var line = Rows.ById(Store, "BusinessEventLine", tax.GetInt("BusinessEventLineId"));
                var businessEvent = Rows.ById(Store, "BusinessEvent", line?.GetInt("ParentId"));
                var taxCode = Rows.ById(Store, "TaxCode", tax.GetInt("TaxCodeId"));
                if (businessEvent == null || taxCode == null || !(businessEvent.GetDate("DateOccurred") is DateTime date) || date < from || date > to
                    || businessEvent.GetBool("DateOccurredIs13Period") && !with13Period)
                    continue;
                yield return new TaxLine
                {
                    TaxCode = taxCode, Rate = taxCode.GetDecimal("Rate"), IsCollected = tax.GetBool("IsCollected"), Amount = line.GetDecimal("Amount"),
                    Tax = Rows.Where(Store, "TaxTransactionComponent", "TaxTransactionId", tax.GetInt("RecordId") ?? 0).Sum(c => c.GetDecimal("Amount")),
                    Share = cash ? PaidShare(businessEvent) : 1m
                };
            }
        }

        /// <summary>The share of a sale or purchase paid (0 to 1); 1 for any other event or none.</summary>
        private static decimal PaidShare(JObject businessEvent)
        {
            var type = (BusinessEventOfType)(businessEvent?.GetInt("Type") ?? 0);
            if (type != BusinessEventOfType.Invoice && type != BusinessEventOfType.Bill)
                return 1m;
            var total = businessEvent.GetDecimal("CachedAmount") + businessEvent.GetDecimal("CachedTaxAmount");
            var paid = businessEvent.GetDecimal("AppliedAmount") - businessEvent.GetDecimal("AllocatedAmount");
            return total == 0m ? 1m : Math.Min(1m, Math.Max(0m, paid / total));
        }

        private sealed class TaxLine
        {
            public JObject TaxCode { get; set; }
            public decimal Rate { get; set; }
            public bool IsCollected { get; set; }
            public decimal Amount { get; set; }
            public decimal Tax { get; set; }
            public decimal Share { get; set; }
        }

        private sealed class AccountLine : IRptBalanceSheet, IRptProfitAndLossAccrual
        {
            public Guid? Uid { get; set; }
            public string Identifier { get; set; }
            public string AccountName { get; set; }
            public AccountType AccountType { get; set; }
            public bool IsHeader { get; set; }
            public decimal Balance { get; set; }
        }

        private sealed class RptResult<T> : IRptResult<T>
        {
            public RptResult(IEnumerable<T> records)
            {
                Records = records;
            }

            public IEnumerable<T> Records { get; }
        }

        private sealed class GstSummaryLine : IRptGSTSummary
        {
            public Guid? TaxCodeUID { get; set; }
            public string TaxCode { get; set; }
            public decimal Rate { get; set; }
            public decimal? SaleValue { get; set; }
            public decimal? PurchaseValue { get; set; }
            public decimal? TaxCollected { get; set; }
            public decimal? TaxPaid { get; set; }
        }

        private sealed class NZGSTReturnOptions : INZGSTReturnOptions
        {
            public int? GSTInputTaxAdjustmentAccountId { get; set; }
            public int? GSTOutputTaxAdjustmentAccountId { get; set; }
            public bool Is13PeriodIncluded { get; set; }
            public DateTime LastReportingDate { get; set; }
            public NZGSTAccountingBasis ReportingBasis { get; set; }
            public NZGSTReportingPeriod ReportingFrequency { get; set; }
        }

        private sealed class NZGSTReturnForm : IRptNZGSTReturnForm
        {
            public string CompanyName { get; set; }
            public string CompanyAddress { get; set; }
            public string CompanyPhone { get; set; }
            public string CompanyGSTRegistrationNumber { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public NZGSTAccountingBasis ReportingBasis { get; set; }
            public decimal Box5 { get; set; }
            public decimal Box6 { get; set; }
            public decimal Box7 { get; set; }
            public decimal Box8 { get; set; }
            public decimal Box9 { get; set; }
            public decimal Box10 { get; set; }
            public decimal Box11 { get; set; }
            public decimal Box12 { get; set; }
            public decimal Box13 { get; set; }
            public decimal Box14 { get; set; }
            public decimal Box15 { get; set; }
        }

        private sealed class PayrollCategory : IRptPayrollCategory
        {
            public Guid? UID { get; set; }
            public int CategoryTypeId { get; set; }
            public string CategoryDescription { get; set; }
        }

        private sealed class RegisterDetail : IRptRegisterDetail
        {
            public IRptPayrollCategory PayrollCategory { get; set; }
            public decimal Period1Amount { get; set; }
            public decimal Period1Hours { get; set; }
        }
    }
}
