/// <summary>
/// Card categories with fixed numeric values, where zero means none.
/// </summary>
public enum CardType
{
	None = 0,

	Customer = 15,

	Supplier = 16,

	Employee = 17,

	Personal = 18,
}
