using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class HuxleyMappingValidator
    {
        /// <summary>
        /// A line's row id must name a line of the saved pay bill (0 for a new line), as ValidateRowIdExistInHuxley checks.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateNonDuplicateRowIds(PayBillEventLineColl huxleyLines, int rowId, string fullPath)
        {
            // A null collection counts as empty, so any non-zero row id gives InvalidURILink and 0
            // passes.
            return ValidateRowIdExistInHuxley(new LineRowVersion { RowID = rowId },
                (huxleyLines ?? new PayBillEventLineColl()).Cast<IBusinessObjectLine>(), fullPath);
        }
    }
}
