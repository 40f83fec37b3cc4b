namespace VALNEVIK.AccountRight.API.Adapter.Version2.Queries
{
	public class QueryEntity
	{
		public int? RecordId { get; set; }
	}
}
