using System;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// The region's current time (see <see cref="RegionUtility"/>), for callers that ask the region for it.
    /// </summary>
    public static class RegionUtilityExtensions
    {
        public static DateTime GetCurrentRegionTime(this ComplianceRegion complianceRegion)
        {
            // Lets a region be asked for its own time; the value is whatever
            // RegionUtility.GetCurrentRegionTime gives for it.
            return RegionUtility.GetCurrentRegionTime(complianceRegion);
        }
    }
}
