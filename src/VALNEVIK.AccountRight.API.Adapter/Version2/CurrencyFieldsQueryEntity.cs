/*
 * Query shape holding an optional record id and a code.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CurrencyFieldsQueryEntity
    {
        public int? RecordId { get; set; }
        public string Code { get; set; }
    }
}
