using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class PurchaseOrderProfessionalRepositoryCommandHelper
    {
        /// <summary>A professional line (the order's original product line) needs the account it is charged to.</summary>
        private static IEnumerable<ValidationResult> BusinessFieldIsRequired(PurchaseOrderProfessionalLine line, int index)
        {
            // Only OriginalProduct lines need an account. The index is the line's position, so the
            // first line reports "Lines[0].Account".
            if (line.Type == OrderLineType.OriginalProduct && line.Account == null)
                yield return new ValidationResult(ValidationErrorCodes.MissingValue, $"Lines[{index}].Account", Severity.Error);
        }
    }
}
