// Stand-in for Huxley's payment value objects: credit terms and their payment type, and a card's payment, card and
// bank details (a bank account itself is Huxley.API.Entities.IBankDetails).
using System;

namespace VALNEVIK.Huxley.API.ValueObjects
{
    /// <summary>
    /// When payment is due under credit terms, as the company file's code (Term.PaymentType): 0 cash on delivery,
    /// 1 prepaid, 2 in a number of days, 3 on a day of the month, 4 a number of days after the end of the month, 5 on a
    /// day of the next month. Any enumeration value of a payment type converts to it.
    /// </summary>
    public struct TermsPaymentType : IEquatable<TermsPaymentType>
    {
        public TermsPaymentType(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator TermsPaymentType(Enum paymentType) => new TermsPaymentType(paymentType == null ? 0 : Convert.ToInt32(paymentType));

        public static implicit operator TermsPaymentType(int value) => new TermsPaymentType(value);

        public static explicit operator int(TermsPaymentType paymentType) => paymentType.Value;

        public static bool operator ==(TermsPaymentType a, TermsPaymentType b) => a.Value == b.Value;

        public static bool operator !=(TermsPaymentType a, TermsPaymentType b) => a.Value != b.Value;

        public bool Equals(TermsPaymentType other) => Value == other.Value;

        public override bool Equals(object obj) => obj is TermsPaymentType other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();
    }

    /// <summary>Credit terms (a Term row).</summary>
    public interface ICreditTerms
    {
        TermsPaymentType PaymentType { get; set; }

        /// <summary>Days until the balance is due, or the day of the month, by payment type.</summary>
        int NumberOfDaysForBalanceDue { get; set; }

        int NumberOfDaysForDiscount { get; set; }

        /// <summary>Percent discount for early payment.</summary>
        double DiscountForEarlyPayment { get; set; }

        /// <summary>Percent monthly charge for late payment.</summary>
        double ChargeForLatePayment { get; set; }
    }

    /// <summary>How a card pays or is paid (a PaymentDetail row).</summary>
    public interface IPaymentDetails
    {
        /// <summary>PaymentMethod record id; null for none.</summary>
        int? PaymentMethodId { get; set; }

        string Notes { get; set; }
    }

    /// <summary>Payment details of a credit card.</summary>
    public interface ICardPaymentDetails : IPaymentDetails
    {
        string CardNumber { get; set; }

        string CardName { get; set; }
    }

    /// <summary>Payment details of a bank account (the PaymentDetail row's BankingDetail row).</summary>
    public interface IBankPaymentDetails : IPaymentDetails
    {
        string BankNumber { get; set; }

        string AccountNumber { get; set; }

        string AccountName { get; set; }
    }
}
