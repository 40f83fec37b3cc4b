// Stand-in for Huxley's payment schedule codes: the type and the status of an instalment of a sale's payment schedule,
// as the company file's numbers (InvoicePaymentSchedule.PaymentType and .Status). Any enumeration value of a schedule
// type or status converts to them, as the payment type of credit terms does.
using System;

namespace VALNEVIK.Huxley.API.ValueObjects
{
    /// <summary>The kind of an instalment (the company file's number).</summary>
    public struct PaymentScheduleType : IEquatable<PaymentScheduleType>
    {
        public PaymentScheduleType(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator PaymentScheduleType(Enum scheduleType) => new PaymentScheduleType(scheduleType == null ? 0 : Convert.ToInt32(scheduleType));

        public static implicit operator PaymentScheduleType(int value) => new PaymentScheduleType(value);

        public static explicit operator int(PaymentScheduleType scheduleType) => scheduleType.Value;

        public static bool operator ==(PaymentScheduleType a, PaymentScheduleType b) => a.Value == b.Value;

        public static bool operator !=(PaymentScheduleType a, PaymentScheduleType b) => a.Value != b.Value;

        public bool Equals(PaymentScheduleType other) => Value == other.Value;

        public override bool Equals(object obj) => obj is PaymentScheduleType other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();
    }

    /// <summary>The state of an instalment (the company file's number): 0 pending, 1 part paid, 2 paid.</summary>
    public struct PaymentScheduleStatus : IEquatable<PaymentScheduleStatus>
    {
        public static readonly PaymentScheduleStatus Pending = new PaymentScheduleStatus(0);

        public static readonly PaymentScheduleStatus PartPayment = new PaymentScheduleStatus(1);

        public static readonly PaymentScheduleStatus Paid = new PaymentScheduleStatus(2);

        public PaymentScheduleStatus(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator PaymentScheduleStatus(Enum status) => new PaymentScheduleStatus(status == null ? 0 : Convert.ToInt32(status));

        public static implicit operator PaymentScheduleStatus(int value) => new PaymentScheduleStatus(value);

        public static explicit operator int(PaymentScheduleStatus status) => status.Value;

        public static bool operator ==(PaymentScheduleStatus a, PaymentScheduleStatus b) => a.Value == b.Value;

        public static bool operator !=(PaymentScheduleStatus a, PaymentScheduleStatus b) => a.Value != b.Value;

        public bool Equals(PaymentScheduleStatus other) => Value == other.Value;

        public override bool Equals(object obj) => obj is PaymentScheduleStatus other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();
    }
}
