using VALNEVIK.AccountRight.API.Adapter.Common;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	/// <summary>
	/// This class represents the pricelevel-detail information to be used in raw queries
	/// </summary>
	public class PriceLevelDetailDto
	{
		/// <summary>
		/// One-based, so 1 becomes PriceLevelA.
		/// </summary>
		public int LevelIndex { get; set; }

		public string Name { get; set; }

		public byte[] ChangeCtr { get; set; }
    }
}
