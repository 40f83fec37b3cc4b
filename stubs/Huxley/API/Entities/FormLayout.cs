// Stand-in for Huxley's form layout value (the layout of a sale or purchase form), stored as its number.
using System;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>A layout number; any enumeration value of a layout converts to it.</summary>
    public struct FormLayout : IEquatable<FormLayout>
    {
        public FormLayout(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator FormLayout(Enum layout) => new FormLayout(layout == null ? 0 : Convert.ToInt32(layout));

        public static implicit operator FormLayout(int value) => new FormLayout(value);

        public static explicit operator int(FormLayout layout) => layout.Value;

        public static bool operator ==(FormLayout a, FormLayout b) => a.Value == b.Value;

        public static bool operator !=(FormLayout a, FormLayout b) => a.Value != b.Value;

        public bool Equals(FormLayout other) => Value == other.Value;

        public override bool Equals(object obj) => obj is FormLayout other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();
    }
}
