/*
 * Holds one labelled identifier value attached to a card.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class IdentifierDto
    {
        public int CardId { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
