using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class QuoteMiscellaneousRepositoryCommandHelper
    {
        /// <summary>
        /// A miscellaneous line names its account; the account and job it names are the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> bdo(QuoteMiscellaneousLine line, int index)
            => line == null ? Enumerable.Empty<ValidationResult>()
                : SaleLineValidation.ValidateAccountAndJob(line.Type == QuoteLineType.Miscellaneous, line.Account, line.Job, Data.GetAccounts.Value, Data.GetJobs.Value, index);
    }
}
