using System;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    /// <summary>
    /// Optional text fields of a request: left out (null), a field takes its default; given empty, it is blanked.
    /// </summary>
    public static class OptionalFieldExtensions
    {
        public static string GetValueOrDefaultOrBlank(this string value, Func<string> getDefault)
        {
            if (value != null)
            {
                return value;
            }

            return getDefault == null ? null : getDefault();
        }
    }
}
