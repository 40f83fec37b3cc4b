// Stand-in for Huxley's value objects: an address, an amount of money, an Australian business number, a currency format.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.ValueObjects
{
    public interface IAddress
    {
        string Salutation { get; set; }

        string Street { get; set; }

        string City { get; set; }

        string State { get; set; }

        string Country { get; set; }

        string PostalCode { get; set; }

        string Phone01 { get; set; }

        string Phone02 { get; set; }

        string Phone03 { get; set; }

        string Fax { get; set; }

        string Email { get; set; }

        string WebAddress { get; set; }

        string ContactName { get; set; }
    }

    public sealed class Money : IMutableAmount
    {
        public Money(decimal value = 0m)
        {
            Value = value;
        }

        public decimal Value { get; set; }

        public static implicit operator Money(decimal value) => new Money(value);

        public static bool operator >(Money money, decimal value) => money != null && money.Value > value;

        public static bool operator <(Money money, decimal value) => money != null && money.Value < value;

        public static bool operator ==(Money money, decimal value) => !ReferenceEquals(money, null) && money.Value == value;

        public static bool operator !=(Money money, decimal value) => !(money == value);

        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class AustralianBusinessNumber
    {
        public string Number { get; set; }

        public string Branch { get; set; }
    }

    public interface ICurrencyFormat
    {
        string CurrencyCode { get; }
    }
}
