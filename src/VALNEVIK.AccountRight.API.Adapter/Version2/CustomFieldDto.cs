/*
 * Holds one indexed custom field value belonging to a card.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomFieldDto
    {
        public int CardId { get; set; }
        public string Value { get; set; }
        public int FieldIndex { get; set; }
    }
}
