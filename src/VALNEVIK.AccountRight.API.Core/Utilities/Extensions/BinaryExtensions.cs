namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    /// <summary>
    /// Row versions as bytes, for callers that name the conversion by this class.
    /// </summary>
    public static class BinaryExtensions
    {
        /// <summary>
        /// The row version as the company file's change counter (see <see cref="RowVersionExtensions.ToBytes"/>).
        /// </summary>
        public static byte[] ToBytes(long rowVersion)
        {
            return rowVersion.ToBytes();
        }
    }
}
