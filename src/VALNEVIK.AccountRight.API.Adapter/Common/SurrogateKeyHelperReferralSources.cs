namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// The referral source lookups as the order and quote command helpers call them: a referral source not yet in the
    /// company file is added when createNonExistingItem (isDefaultConvSrc) is true.
    /// </summary>
    public static class SurrogateKeyHelperReferralSources
    {
        /// <summary>
        /// A call with three arguments binds here rather than to the overload below, because C#
        /// prefers the overload that needs no default value.
        /// </summary>
        public static int? GetReferralSourceId(this ISurrogateKeyHelper helper, ApiCompanyFile companyFile, string referralSource, bool createNonExistingItem)
        {
            return helper.GetReferralSourceId(companyFile, referralSource, isAutoInsert: createNonExistingItem);
        }

        /// <summary>
        /// A missing referral source is added only when isDefaultConvSrc and isAutoInsert are both
        /// true.
        /// </summary>
        public static int? GetReferralSourceId(this ISurrogateKeyHelper helper, ApiCompanyFile companyFile, string referralSource, bool isDefaultConvSrc, bool isAutoInsert = true)
        {
            return helper.GetReferralSourceId(companyFile, referralSource, isAutoInsert: isDefaultConvSrc && isAutoInsert);
        }
    }
}
