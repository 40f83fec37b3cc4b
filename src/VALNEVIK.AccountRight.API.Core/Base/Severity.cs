/*
 * Severity of an error, with explicit numbers; Info shares Information's value 2, so both name the
 * same level.
 */
namespace VALNEVIK.AccountRight.API.Core.Base
{
    public enum Severity
    {
        Error = 0,
        Warning = 1,
        Information = 2,
        Caution = 3,
        Critical = 4,
        Fatal = 5,
        Medium = 6,
        Auto = 7,
        Info = Information,
        NonFatal = 8,
        NonRecoverable = 9,
        Severe = 10
    }
}
