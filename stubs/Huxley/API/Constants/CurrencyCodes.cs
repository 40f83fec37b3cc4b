// Stand-in for Huxley's API constants: the local currency of each compliance region.
namespace VALNEVIK.Huxley.API.Constants
{
    public static class CurrencyCodes
    {
        public const string Australia = "AUD";

        public const string NewZealand = "NZD";
    }
}
