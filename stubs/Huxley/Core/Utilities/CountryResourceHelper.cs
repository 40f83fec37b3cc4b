// Stand-in for Huxley.Core's country resource helper: the names of the countries (English names of the regions .NET
// knows) and a country's name from its two-letter code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VALNEVIK.Huxley.Core.Utilities
{
    public static class CountryResourceHelper
    {
        private static readonly Lazy<IReadOnlyList<string>> Names = new Lazy<IReadOnlyList<string>>(() => CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(c => Region(c.Name)?.EnglishName)
            .Where(n => !string.IsNullOrEmpty(n))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList());

        public static IEnumerable<string> ValidCountryNames => Names.Value;

        /// <summary>The name of the country with the two-letter code; null when the code names none.</summary>
        public static string GetCountryName(string countryCode)
            => string.IsNullOrWhiteSpace(countryCode) || countryCode.Trim().Length != 2 ? null : Region(countryCode.Trim())?.EnglishName;

        private static RegionInfo Region(string name)
        {
            try
            {
                return new RegionInfo(name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
