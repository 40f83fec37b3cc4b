/*
 * Checks line row IDs against the existing lines they refer to. A non-zero row ID must not be
 * negative and must equal the Id of one of the existing lines. No non-zero row ID may appear on
 * more than one line. Null lines and row ID 0 are exempt from all of these checks, and each method
 * returns its errors as a sequence built up with Concat.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Lines; 

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class HuxleyMappingValidator
    {
        public static IEnumerable<ValidationResult> ValidateRowIdExistInHuxley(LineRowVersion line,
                                                                   IEnumerable<IBusinessObjectLine> huxleyLines,
                                                                   string fullPath)
        {
            var validationResults = Enumerable.Empty<ValidationResult>();

            if (line is not null)
            {
                // A negative ID that also matches no existing line gets this error and the
                // InvalidURILink error below, so two results in total.
                if (line.RowID < 0)
                {
                    validationResults = validationResults.Concat(new[] { new ValidationResult(ValidationErrorCodes.IncorrectRowID, fullPath) });
                }
                // All is true on an empty sequence, so any non-zero row ID fails when huxleyLines
                // is empty.
                if (line.RowID != 0 && huxleyLines.All(t => t.Id != line.RowID))
                {
                    validationResults = validationResults.Concat(new[] { new ValidationResult(ValidationErrorCodes.InvalidURILink, fullPath) });
                }
            }

            return validationResults;
        }

        public static IEnumerable<ValidationResult> ValidateNonDuplicateRowIds(IEnumerable<LineRowVersion> rowLines, string fullPath)
        {
            // One RecordAlreadyExists error is produced per duplicated ID value, not per extra
            // line. For example, IDs 5, 5, 5, 7, 7 give two errors.
            return Enumerable.Empty<ValidationResult>()
                .Concat(rowLines.Maybe(lines => lines
                    .Where(l => l is not null && l.RowID != 0)
                    .GroupBy(g => g.RowID)
                    .Where(g => g.Count() > 1)
                    .Select(g => new ValidationResult(ValidationErrorCodes.RecordAlreadyExists, fullPath)), Enumerable.Empty<ValidationResult>()));
        }
    }
}
