namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// Formats log values as key="value" pairs that Splunk extracts as fields.
    /// </summary>
    public static class SplunkFormatHelper
    {
        public static string FormatKeyValuePair(LogItem key, string value)
        {
            return $"{key}=\"{(value ?? string.Empty).Replace("\"", "\\\"")}\"";
        }
    }
}
