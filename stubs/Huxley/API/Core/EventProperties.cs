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

        /// <summary>An int: the layout of a sale or purchase.</summary>
        public const string Layout = "Layout";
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
