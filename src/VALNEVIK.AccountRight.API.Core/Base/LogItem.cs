/*
 * Log keys; SplunkFormatHelper writes the member's name as the key.
 */
namespace VALNEVIK.AccountRight.API.Core.Base
{
    public enum LogItem
    {
        HuxleyValidationError,
        Validation
    }
}
