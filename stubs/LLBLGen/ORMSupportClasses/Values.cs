// Stand-in for the LLBLGen Pro runtime's value conversion and comparison.
// Stored values become field types; values compare as the database compares them (numbers by value, text ignoring case).
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    internal static class ValueConverter
    {
        public static T Convert<T>(object value) => (T)Convert(value, typeof(T));

        /// <summary>Converts a stored or computed value to the type; null gives the type's default.</summary>
        public static object Convert(object value, Type type)
        {
            if (value is JValue jValue)
                value = jValue.Value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            var inv = CultureInfo.InvariantCulture;
            if (target == typeof(string))
                return value is DateTime date ? date.ToString("s", inv) : System.Convert.ToString(value, inv);
            if (target.IsEnum)
                return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, System.Convert.ToInt64(value, inv));
            if (target == typeof(byte[]) && value is string base64)
                return System.Convert.FromBase64String(base64);
            if (target == typeof(byte[]) && (value is long || value is int))
                return BigEndian(System.Convert.ToInt64(value, inv));
            if (target == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (target == typeof(bool) && value is string text)
                return text == "1" || bool.Parse(text);
            if (target == typeof(DateTime) && value is string dateText)
                return DateTime.Parse(dateText, inv, DateTimeStyles.RoundtripKind);
            // a value object made from its code, such as the terms' payment type
            if (value is IConvertible && !typeof(IConvertible).IsAssignableFrom(target) && target.GetConstructor(new[] { typeof(int) }) != null)
                return Activator.CreateInstance(target, System.Convert.ToInt32(value, inv));
            if (value is IConvertible)
                return System.Convert.ChangeType(value is Enum ? System.Convert.ToInt64(value, inv) : value, target, inv);
            throw Unconvertible(value, type);
        }

        /// <summary>A number as a row version: 8 bytes, most significant first.</summary>
        private static byte[] BigEndian(long number)
        {
            var bytes = new byte[8];
            for (var i = 7; i >= 0; i--, number >>= 8)
                bytes[i] = (byte)(number & 0xFF);
            return bytes;
        }

        private static InvalidCastException Unconvertible(object value, Type type)
            => new InvalidCastException($"Cannot convert {value.GetType().Name} value '{value}' to {type.Name}");
    }

    internal static class ValueComparer
    {
        /// <summary>
        /// A value in a comparable form: null, decimal (numbers, enums, bools), string, DateTime (a DateTimeOffset as its clock
        /// time, as the database converts it), Guid, byte[].
        /// </summary>
        public static object Normalize(object value)
        {
            if (value is JValue jValue)
                value = jValue.Value;
            switch (value)
            {
                case null:
                case DBNull _:
                    return null;
                case Enum e:
                    return (decimal)System.Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case bool b:
                    return b ? 1m : 0m;
                case char c:
                    return c.ToString();
                case DateTimeOffset offset:
                    return offset.DateTime;
                case double d:
                    return d >= (double)decimal.MinValue && d <= (double)decimal.MaxValue ? (decimal)d : (object)d;
                case float f:
                    return (decimal)f;
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _: case decimal _:
                    return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        /// <summary>A key under which equal values (as the database compares them) are equal.</summary>
        public static object Key(object value)
        {
            var n = Normalize(value);
            switch (n)
            {
                case string s:
                    return s.TrimEnd().ToUpperInvariant();
                case byte[] bytes:
                    return System.Convert.ToBase64String(bytes);
                default:
                    return n;
            }
        }

        /// <summary>Compares two values; null when either is null or they cannot be compared.</summary>
        public static int? Compare(object left, object right)
        {
            var a = Normalize(left);
            var b = Normalize(right);
            if (a == null || b == null)
                return null;
            if (a is string && !(b is string))
                a = Coerce((string)a, b);
            else if (b is string && !(a is string))
                b = Coerce((string)b, a);
            if (a == null || b == null)
                return null;
            switch (a)
            {
                case string s when b is string t:
                    return string.Compare(s.TrimEnd(), t.TrimEnd(), StringComparison.InvariantCultureIgnoreCase);
                case decimal x when b is decimal y:
                    return x.CompareTo(y);
                case byte[] x when b is byte[] y:
                    for (var i = 0; i < Math.Min(x.Length, y.Length); i++)
                        if (x[i] != y[i])
                            return x[i].CompareTo(y[i]);
                    return x.Length.CompareTo(y.Length);
            }
            if (a.GetType() == b.GetType() && a is IComparable comparable)
                return comparable.CompareTo(b);
            if (a is IConvertible && b is IConvertible)
            {
                try
                {
                    return System.Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(System.Convert.ToDouble(b, CultureInfo.InvariantCulture));
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
                {
                }
            }
            return null;
        }

        /// <summary>Sort order of two values, nulls first as the database sorts them.</summary>
        public static int SortCompare(object left, object right)
        {
            var a = Normalize(left);
            var b = Normalize(right);
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            return Compare(a, b) ?? 0;
        }

        /// <summary>The text converted to the kind of the other value, as the database converts a string it compares with a typed value.</summary>
        private static object Coerce(string text, object other)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (other)
            {
                case decimal _:
                    return decimal.TryParse(text, NumberStyles.Float, inv, out var d) ? d
                        : bool.TryParse(text, out var b) ? (b ? 1m : 0m) : (object)null;
                case DateTime _:
                    return DateTime.TryParse(text, inv, DateTimeStyles.RoundtripKind, out var date) ? date : (object)null;
                case Guid _:
                    return Guid.TryParse(text, out var guid) ? guid : (object)null;
                case byte[] _:
                    try { return System.Convert.FromBase64String(text); } catch (FormatException) { return null; }
                default:
                    return text;
            }
        }
    }
}
