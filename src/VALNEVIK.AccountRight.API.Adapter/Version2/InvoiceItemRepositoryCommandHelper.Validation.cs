using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InvoiceItemRepositoryCommandHelper
    {
        /// <summary>
        /// A service line of an item invoice sells to an account, which must be one of the company file's.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateServiceLineSurrogateKeys(IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys, InvoiceItemLine line, int index)
        {
            // The index counts only service lines, and it is made 1-based. The third service line
            // is reported as 3.
            return ValidateSurrogateKey(surrogateKeys["Account"], line.Account, index + 1);
        }
    }
}
