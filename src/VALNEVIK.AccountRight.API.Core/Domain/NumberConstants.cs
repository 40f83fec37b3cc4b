namespace VALNEVIK.AccountRight.API.Core.Domain
{
    /// <summary>
    /// Named numbers for comparisons in mapping code.
    /// </summary>
    public static class NumberConstants
    {
        public const int Zero = 0;
    }
}
