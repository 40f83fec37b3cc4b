using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public abstract partial class InvoiceRepositoryCommandHelperBase<TInvoice, TInvoiceLine>
  {
    /// <summary>
    /// The tax code of each line must be one of the company file's.
    /// </summary>
    private static IEnumerable<ValidationResult> ValidateInvoiceLines(ApiCompanyFile apiCompanyFile, IList<TInvoiceLine> lines)
    {
      var taxCodes = new TaxCodeLookup(apiCompanyFile).TaxCodes;
      // The zero-based index puts each error on that line's path; callers skip this when Lines is
      // null.
      return lines.SelectMany((line, index) => TaxCodeValidator.ValidateNonNullTaxCodeExists(line.TaxCode, taxCodes, $"Lines[{index}].TaxCode.UID"));
    }

    /// <summary>
    /// The job of the line must be one of the company file's.
    /// </summary>
    private static IEnumerable<ValidationResult> ValidateLineSurrogateKeyExistence(TInvoiceLine line, int index, IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys)
    {
      // surrogateKeys must hold a "Job" entry, or the indexer throws.
      return JobValidator.ValidateNonNullJobExists(line.Job, surrogateKeys["Job"], $"Lines[{index}].Job.UID");
    }

    /// <summary>
    /// The account of line number lineNumber (counted from 1) must be one of the company file's.
    /// </summary>
    protected static IEnumerable<ValidationResult> ValidateSurrogateKey(IDictionary<Guid, ILookup> accounts, AccountLink account, int lineNumber)
    {
      return AccountValidator.ValidateNonNullAccountExists(account, accounts, $"Lines[{lineNumber - 1}].Account.UID");
    }
  }
}
