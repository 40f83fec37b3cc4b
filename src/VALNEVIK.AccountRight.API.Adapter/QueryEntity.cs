/*
 * Query shape holding only an optional record id.
 */
namespace VALNEVIK.AccountRight.API.Adapter
{
	public class QueryEntity
	{
		public int? RecordId { get; set; }
	}
}
