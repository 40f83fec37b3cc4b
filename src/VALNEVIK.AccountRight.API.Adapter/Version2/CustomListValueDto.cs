/*
 * Carries one item's custom list entry: the list's position, its name and the chosen value.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomListValueDto
    {
        public int ItemId { get; set; }
        public int ListIndex { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
