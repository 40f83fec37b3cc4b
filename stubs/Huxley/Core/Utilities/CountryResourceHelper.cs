// Stand-in for Huxley's country resources: the country names a person's origin country may be, and the names of their
// ISO 3166 two-letter codes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Core.Utilities
{
    public static class CountryResourceHelper
    {
        private static readonly Dictionary<string, string> NamesByCode = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["AU"] = "Australia", ["NZ"] = "New Zealand", ["GB"] = "United Kingdom", ["IE"] = "Ireland", ["US"] = "United States",
            ["CA"] = "Canada", ["IN"] = "India", ["CN"] = "China", ["JP"] = "Japan", ["KR"] = "South Korea", ["VN"] = "Vietnam",
            ["PH"] = "Philippines", ["ID"] = "Indonesia", ["MY"] = "Malaysia", ["SG"] = "Singapore", ["TH"] = "Thailand",
            ["FJ"] = "Fiji", ["PG"] = "Papua New Guinea", ["ZA"] = "South Africa", ["DE"] = "Germany", ["FR"] = "France",
            ["IT"] = "Italy", ["GR"] = "Greece", ["NL"] = "Netherlands"
        };

        public static IEnumerable<string> ValidCountryNames => NamesByCode.Values.OrderBy(n => n);

        /// <summary>The name of the country with the code; null for an unknown code.</summary>
        public static string GetCountryName(string code)
            => code != null && NamesByCode.TryGetValue(code.Trim(), out var name) ? name : null;
    }
}
