/*
 * Builds one New Zealand GST return for a company file from query-string parameters. GetEntities
 * rejects files from other regions, reads six parameters from the original request URI and
 * validates them. It then resolves the two adjustment account GUIDs to record ids and fills a
 * fresh options object. The report service produces the return form, whose fields are copied into
 * a single NZGSTReport. Validation errors raised by that service are kept only at Error severity
 * and translated into API validation results, so a successful call yields a one-item list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;
using Severity = VALNEVIK.Huxley.API.Core.Validation.Severity;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public class NZGSTReportQueryHelper : QueryHelperEx<NZGSTReport>
  {
    private readonly INzgstReportValidator _nzgstReportValidator;
    private readonly ISurrogateKeyHelper _surrogateKeyHelper;

    public NZGSTReportQueryHelper(
      IApiRequestLogWriter requestLogWriter,
      INzgstReportValidator nzgstReportValidator,
      ISurrogateKeyHelper surrogateKeyHelper)
      : base(requestLogWriter)
    {
      this._nzgstReportValidator = nzgstReportValidator;
      this._surrogateKeyHelper = surrogateKeyHelper;
    }

    [ExcludeFromCoverage("Forced to implement")]
    protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(
      string surrogateKey)
    {
      throw new NotSupportedException();
    }

    protected override IEnumerable<NZGSTReport> GetEntities(
      ApiCompanyFile apiCompanyFile,
      IPredicate filterPredicate)
    {
      // Only New Zealand files can produce this report; other regions get
      // ResourceNotSupportedException before any parameter is read.
      if (apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion !=
          ComplianceRegion.NewZealand)
        throw new ResourceNotSupportedException();

      // Parameters come from the original request URI, not from filterPredicate. When that URI is
      // null, Maybe yields an empty collection. A missing key also reads as null from
      // NameValueCollection.
      NameValueCollection queryString =
        ApiRequestContext.OriginalRequestUri.Maybe<Uri, NameValueCollection>(
          (Func<Uri, NameValueCollection>) (x => UriExtensions.ParseQueryString(x)),
          new NameValueCollection());

      string singleValue1 = queryString["endDate"];
      string singleValue2 = queryString["yearEndAdjust"];
      string singleValue3 = queryString["reportingPeriod"];
      string singleValue4 = queryString["reportingBasis"];
      string singleValue5 = queryString["inputAdjAccount"];
      string singleValue6 = queryString["outputAdjAccount"];

      IEnumerable<ValidationResult> source =
        _nzgstReportValidator.ValidateQueryParameters(singleValue1, singleValue2,
          singleValue3, singleValue4, singleValue5, singleValue6);
      // Every parameter problem is reported together in one exception before any account lookup or
      // report work happens.
      if (source.Any<ValidationResult>())
        throw new ValidationException(source);

      // Accounts are resolved only after the parameters pass, since each lookup can throw on its
      // own; an absent parameter gives a null id.
      int? accountIdFromGuid1 =
        GetAccountIdFromGuid(apiCompanyFile, singleValue5);
      int? accountIdFromGuid2 =
        GetAccountIdFromGuid(apiCompanyFile, singleValue6);
      INZGSTReturnOptions gstReturnOptions =
        GetGstReturnOptions(apiCompanyFile, singleValue1, singleValue2,
          singleValue3, singleValue4, accountIdFromGuid1, accountIdFromGuid2);
      IPresentationGstSalesTaxReportsService reportsService =
        apiCompanyFile.CreateService<IPresentationGstSalesTaxReportsService>();
      IRptNZGSTReturnForm gstForm;
      try
      {
        gstForm = reportsService.GetNZGSTReturnForm(gstReturnOptions);
      }
      catch (HuxleyValidationException ex)
      {
        // Each error is mapped by TranslateHuxleyValidation first; wherever that returns null, the
        // general translator handles it, using the options for context.
        throw new ValidationException((IEnumerable<ValidationResult>)ex.ValidationResults
          .Where<IValidationResult>((Func<IValidationResult, bool>) (t =>
            t.Severity == Severity.Error)).Select<IValidationResult, ValidationResult>(
            (Func<IValidationResult, ValidationResult>) (result =>
              TranslateHuxleyValidation(result) ??
              GeneralHuxleyValidationTranslator.Translate(result,
                gstReturnOptions))).ToArray<ValidationResult>());
      }

      // The raw reportingPeriod string is passed, so the report echoes exactly what the caller
      // sent.
      NZGSTReport nzgstReport = MapGstFormToNZGstReport(gstForm, singleValue3);
      return new List<NZGSTReport>()
      {
        nzgstReport
      }.AsQueryable<NZGSTReport>();
    }

    /// <summary>
    /// Maps two known service codes to API error codes with fixed messages, keeping the service's
    /// severity. Any other code returns null so the caller falls back to the general translator.
    /// </summary>
    private ValidationResult TranslateHuxleyValidation(IValidationResult result)
    {
      ValidationCodes code = result.Code;
      if (code == ValidationCodes.LastMonthInReportPeriodOutOfRange)
        return new ValidationResult(ValidationErrorCodes.ReportDateRangeIssue, "",
          GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity),
          "Last month in reporting period is out of range");
      return code == ValidationCodes.YouCannotReportGSTTransactionInTheCompanyBefore
        ? new ValidationResult(ValidationErrorCodes.ReportDateBeforeConversionDate, "",
          GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity),
          "Date is before conversion date")
        : (ValidationResult) null;
    }

    /// <summary>
    /// Returns null when the string is null or empty. Otherwise it looks the account up through the
    /// surrogate key map and hands its id, or 0 when the key is absent, to the validator. When the
    /// validator objects, it throws a ValidationException with that single result.
    /// </summary>
    private int? GetAccountIdFromGuid(
      ApiCompanyFile apiCompanyFile,
      string accountGuidString)
    {
      int? fromGuid = new int?();
      if (!string.IsNullOrEmpty(accountGuidString))
      {
        Guid key = new Guid();
        Guid.TryParse(accountGuidString, out key);
        IDictionary<Guid, ILookup> accountsKeysMap =
          _surrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile, new Guid[] { key });
        ValidationResult validationResult =
          _nzgstReportValidator.ValidateGstAccountId(
            accountsKeysMap.ContainsKey(key) ? accountsKeysMap[key].Id : 0);
        if (validationResult != null)
          throw new ValidationException(new ValidationResult[] { validationResult });
        fromGuid = new int?(accountsKeysMap[key].Id);
      }

      return fromGuid;
    }

    private INZGSTReturnOptions GetGstReturnOptions(
      ApiCompanyFile apiCompanyFile,
      string endDate,
      string yearEndAdjust,
      string reportingPeriod,
      string reportingBasis,
      int? gstInputAdjAccount,
      int? gstOutputAdjAccount)
    {
      // Starts from the service's new options object, so fields not set here keep that object's
      // values.
      INZGSTReturnOptions newNzgstReturnOptions =
        apiCompanyFile.CreateService<INZGSTReturnOptionsService>()
          .GetNewNZGSTReturnOptions();
      newNzgstReturnOptions.GSTInputTaxAdjustmentAccountId = gstInputAdjAccount;
      newNzgstReturnOptions.GSTOutputTaxAdjustmentAccountId = gstOutputAdjAccount;
      // The comparison is case-insensitive: "True" or "TRUE" gives true, and any other text such
      // as "yes" gives false.
      newNzgstReturnOptions.Is13PeriodIncluded = yearEndAdjust.ToLower() == "true";
      // endDate must match yyyy-MM-dd exactly under the invariant culture; a value like "31/03"
      // throws FormatException.
      newNzgstReturnOptions.LastReportingDate = DateTime.ParseExact(endDate,
        "yyyy-MM-dd", (IFormatProvider) CultureInfo.InvariantCulture);
      newNzgstReturnOptions.ReportingBasis = GetReportingBasis(reportingBasis);
      newNzgstReturnOptions.ReportingFrequency = GetReportFrequency(reportingPeriod);
      return newNzgstReturnOptions;
    }

    /// <summary>
    /// Case-insensitive mapping: for example "2M" lowers to "2m" and gives Bimonthly. Anything
    /// other than 1m, 2m or 6m throws InvalidDataException with the raw value in its message.
    /// </summary>
    private NZGSTReportingPeriod GetReportFrequency(string reportingPeriod)
    {
      NZGSTReportingPeriod reportFrequency;
      switch (reportingPeriod.ToLower())
      {
        case "1m":
          reportFrequency = NZGSTReportingPeriod.Monthly;
          break;
        case "2m":
          reportFrequency = NZGSTReportingPeriod.Bimonthly;
          break;
        case "6m":
          reportFrequency = NZGSTReportingPeriod.SixMonthly;
          break;
        default:
          throw new InvalidDataException("Reporting Period: <" + reportingPeriod +
                                         "> is not valid");
      }

      return reportFrequency;
    }

    /// <summary>
    /// Accepts invoice, cash or hybrid in any casing; any other value throws InvalidDataException
    /// quoting the raw input.
    /// </summary>
    private NZGSTAccountingBasis GetReportingBasis(string reportingBasis)
    {
      NZGSTAccountingBasis reportingBasis1;
      switch (reportingBasis.ToLower())
      {
        case "invoice":
          reportingBasis1 = NZGSTAccountingBasis.Invoice;
          break;
        case "cash":
          reportingBasis1 = NZGSTAccountingBasis.Cash;
          break;
        case "hybrid":
          reportingBasis1 = NZGSTAccountingBasis.Hybrid;
          break;
        default:
          throw new InvalidDataException("Reporting Basis: <" + reportingBasis +
                                         "> is not valid");
      }

      return reportingBasis1;
    }

    /// <summary>
    /// Copies company details and period dates from the form, and return boxes 5 to 15 in order
    /// into the named totals. ReportingBasis becomes the enum member name, so Cash gives "Cash".
    /// ReportingPeriod keeps the caller's string, so "2M" stays "2M".
    /// </summary>
    private NZGSTReport MapGstFormToNZGstReport(
      IRptNZGSTReturnForm gstForm,
      string reportingPeriod)
    {
      return new NZGSTReport()
      {
        CompanyName = gstForm.CompanyName,
        Address = gstForm.CompanyAddress,
        PhoneNumber = gstForm.CompanyPhone,
        IrdNumber = gstForm.CompanyGSTRegistrationNumber,
        StartDate = gstForm.FromDate,
        EndDate = gstForm.ToDate,
        ReportingBasis =
          Enum.GetName(typeof (NZGSTAccountingBasis), (object) gstForm.ReportingBasis),
        ReportingPeriod = reportingPeriod,
        TotalSales = gstForm.Box5,
        ZeroRatedSupplies = gstForm.Box6,
        NetGSTSales = gstForm.Box7,
        TotalGSTCollectedOnSales = gstForm.Box8,
        DebitAdjustments = gstForm.Box9,
        TotalGSTCollected = gstForm.Box10,
        TotalPurchases = gstForm.Box11,
        TotalGSTCollectedOnPurchases = gstForm.Box12,
        CreditAdjustments = gstForm.Box13,
        TotalGSTCredit = gstForm.Box14,
        PaymentAmount = gstForm.Box15
      };
    }

    protected override IPredicate GetSingleEntityPredicate(Guid id) => (IPredicate) null;
  }
}
