/*
 * One entry of a custom list, held in CustomList.Values as text.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class CustomListValue
    {
        public string Value { get; set; }
    }
}
