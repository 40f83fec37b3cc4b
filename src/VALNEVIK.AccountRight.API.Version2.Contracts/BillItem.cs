namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bill of the item layout.
    /// </summary>
    public class BillItem : BillWithLines<BillItemLine>
    {
    }
}
