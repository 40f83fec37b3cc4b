// Stand-in for Huxley's enumerations in VALNEVIK.Huxley.API.Enums: card types (Card.CardType) and UI access flags.
using System;

namespace VALNEVIK.Huxley.API.Enums
{
    /// <summary>The kind of a card, as stored in Card.CardType.</summary>
    public enum CardType
    {
        Customer = 15,
        Supplier = 16,
        Employee = 17,
        Personal = 18
    }

    [Flags]
    public enum UIAccessFlag
    {
        None = 0
    }
}
