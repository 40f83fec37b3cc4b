namespace VALNEVIK.AccountRight.API.Core.Utilities
{
    /// <summary>
    /// Constants of the API service.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The categories the API traces method executions under.
        /// </summary>
        public static class TraceCategories
        {
            /// <summary>
            /// Session state method executions are traced under this category name.
            /// </summary>
            public const string SessionState = "SessionState";
        }
    }
}
