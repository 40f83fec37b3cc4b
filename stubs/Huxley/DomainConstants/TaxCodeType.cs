// Stand-in for Huxley's domain constants: the company file's tax code type numbers (TaxCode.TaxCodeType).
namespace VALNEVIK.Huxley.DomainConstants
{
    /// <summary>
    /// Tax code type numbers as the TaxCode row stores them (the same numbers as the API contracts' tax code types).
    /// </summary>
    public static class TaxCodeType
    {
        public const int GST = 1;

        /// <summary>Import duty: a tax code for duty paid on imports.</summary>
        public const int ExemptImport = 3;

        /// <summary>Withholding tax for suppliers who quote no number (resident).</summary>
        public const int W2Withholding = 7;

        /// <summary>Withholding tax for non-residents.</summary>
        public const int W4Withholding = 8;
    }
}
