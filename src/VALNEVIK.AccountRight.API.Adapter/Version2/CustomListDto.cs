/*
 * Holds one card's value in a named, indexed custom list.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomListDto
    {
        public int CardId { get; set; }
        public string Value { get; set; }
        public int ListIndex { get; set; }
        public string ListName { get; set; }
    }
}
