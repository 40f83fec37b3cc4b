/*
 * A validation failure, read through the Error it reports to callers.
 */
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Core.Domain
{
    public interface IValidationResult
    {
        Error Error { get; }
    }
}
