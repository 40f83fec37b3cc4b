/*
 * Holds one item's value for a custom field, with an optional field index.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomFieldValueDto
    {
        public int ItemId { get; set; }
        public int? FieldIndex { get; set; }
        public string Value { get; set; }
    }
}
