// Stand-in helpers of Huxley's utilities: typed reads and writes of a company file row's field values.
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace VALNEVIK.Huxley.Utilities.Extensions
{
    public static class CompanyFileRowExtensions
    {
        public static string GetString(this JObject row, string field)
        {
            var token = row[field];
            return token == null || token.Type == JTokenType.Null ? null : token.Type == JTokenType.Date ? token.Value<DateTime>().ToString("s", CultureInfo.InvariantCulture) : token.ToString();
        }

        public static int? GetInt(this JObject row, string field)
        {
            var token = row[field];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return token.Type == JTokenType.String ? int.Parse((string)token, CultureInfo.InvariantCulture) : token.Value<int>();
        }

        public static decimal GetDecimal(this JObject row, string field)
        {
            var token = row[field];
            if (token == null || token.Type == JTokenType.Null)
                return 0m;
            return token.Type == JTokenType.String ? decimal.Parse((string)token, CultureInfo.InvariantCulture) : token.Value<decimal>();
        }

        public static double GetDouble(this JObject row, string field)
        {
            var token = row[field];
            if (token == null || token.Type == JTokenType.Null)
                return 0d;
            return token.Type == JTokenType.String ? double.Parse((string)token, CultureInfo.InvariantCulture) : token.Value<double>();
        }

        public static bool GetBool(this JObject row, string field, bool defaultValue = false)
        {
            var token = row[field];
            if (token == null || token.Type == JTokenType.Null)
                return defaultValue;
            if (token.Type == JTokenType.String)
                return (string)token == "1" || bool.Parse((string)token);
            return token.Type == JTokenType.Integer ? token.Value<long>() != 0 : token.Value<bool>();
        }

        public static DateTime? GetDate(this JObject row, string field)
        {
            var token = row[field];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return token.Type == JTokenType.String
                ? DateTime.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : token.Value<DateTime>();
        }

        public static Guid? GetGuid(this JObject row, string field)
        {
            var text = row.GetString(field);
            return string.IsNullOrEmpty(text) ? (Guid?)null : Guid.Parse(text);
        }

        /// <summary>A byte[] field (such as ChangeCtr): stored as base64; an integer is read as an 8-byte big-endian number.</summary>
        public static byte[] GetBytes(this JObject row, string field)
        {
            var token = row[field];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token.Type == JTokenType.Integer)
            {
                var number = token.Value<long>();
                var bytes = new byte[8];
                for (var i = 7; i >= 0; i--, number >>= 8)
                    bytes[i] = (byte)(number & 0xFF);
                return bytes;
            }
            return token.Type == JTokenType.Bytes ? token.Value<byte[]>() : Convert.FromBase64String((string)token);
        }

        /// <summary>Sets a field; null clears it, byte[] is stored as base64, a Guid as its string.</summary>
        public static void Set(this JObject row, string field, object value)
        {
            switch (value)
            {
                case null:
                    row[field] = JValue.CreateNull();
                    break;
                case byte[] bytes:
                    row[field] = Convert.ToBase64String(bytes);
                    break;
                case Guid guid:
                    row[field] = guid.ToString();
                    break;
                case Enum enumValue:
                    row[field] = Convert.ToInt64(enumValue, CultureInfo.InvariantCulture);
                    break;
                default:
                    row[field] = JToken.FromObject(value);
                    break;
            }
        }
    }
}
