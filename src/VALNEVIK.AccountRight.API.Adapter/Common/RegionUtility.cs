/*
 * Gives the current local time for a compliance region: New Zealand time for NewZealand and
 * Australian Eastern time for every other region.
 */
using System;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class RegionUtility
    {
        public static DateTime GetCurrentRegionTime(ComplianceRegion complianceRegion)
        {
            try
            {
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById("AUS Eastern Standard Time");
                if (complianceRegion == ComplianceRegion.NewZealand)
                {
                    timeZone = TimeZoneInfo.FindSystemTimeZoneById("New Zealand Standard Time");
                }
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
            }
            catch (Exception)
            {
                return DateTime.UtcNow;
            }
        }
    }
}
