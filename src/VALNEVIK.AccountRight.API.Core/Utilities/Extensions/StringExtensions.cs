namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    public static class StringExtensions
    {
        /// <summary>True when the text is null or empty (string.IsNullOrEmpty as an extension).</summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
