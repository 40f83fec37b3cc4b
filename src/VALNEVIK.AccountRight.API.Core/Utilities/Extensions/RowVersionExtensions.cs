using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    /// <summary>
    /// Converts a company file row version (8 bytes, big-endian) to the API's long RowVersion and back.
    /// </summary>
    public static class RowVersionExtensions
    {
        private const int RowVersionLength = 8;

        public static long ToLong(this byte[] rowVersion)
        {
            if (rowVersion == null)
            {
                return 0;
            }

            long value = 0;
            foreach (var b in rowVersion)
            {
                value = (value << 8) | b;
            }

            return value;
        }

        public static byte[] ToBytes(this long rowVersion)
        {
            var bytes = new byte[RowVersionLength];
            for (var i = RowVersionLength - 1; i >= 0; i--)
            {
                bytes[i] = (byte)rowVersion;
                rowVersion >>= 8;
            }

            return bytes;
        }

        /// <summary>
        /// One row version for a resource read from several rows: it changes whenever any of their row versions changes.
        /// </summary>
        public static long CreateAggregateRowVersion(this IEnumerable<byte[]> rowVersions)
        {
            return rowVersions.Aggregate(0L, (sum, rowVersion) => unchecked(sum + rowVersion.ToLong()));
        }
    }
}
