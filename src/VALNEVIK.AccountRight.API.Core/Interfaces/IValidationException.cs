/*
 * An exception carrying validation results; ValidationException gives every result except the
 * suppressed ones.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public interface IValidationException
    {
        IEnumerable<IValidationResult> ValidationResults { get; }
    }
}
