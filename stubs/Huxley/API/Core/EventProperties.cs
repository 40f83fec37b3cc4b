// Stand-in for Huxley's event properties: named values a business event carries besides its fields (how its screen
// showed it), by key.
namespace VALNEVIK.Huxley.API.Core
{
    /// <summary>The keys of a business event's properties.</summary>
    public static class EventPropertyKeys
    {
        /// <summary>A bool: the amounts were entered tax inclusive.</summary>
        public const string IsTaxInclusiveOnScreen = "IsTaxInclusiveOnScreen";

        /// <summary>An int: the number of the screen that made the event.</summary>
        public const string CreatedByScreen = "CreatedByScreen";

        /// <summary>An int: the layout of a sale or purchase (a sale's is its InvoiceLayoutType number).</summary>
        public const string Layout = "Layout";

        /// <summary>A bool: an online payment of the sale can carry a surcharge.</summary>
        public const string CanApplySurcharge = "CanApplySurcharge";

        /// <summary>A bool: the sale can be paid by BPAY.</summary>
        public const string CanApplyBPay = "CanApplyBPay";
    }

    /// <summary>The value of an event property.</summary>
    public class PropertyObject
    {
        public PropertyObject(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
