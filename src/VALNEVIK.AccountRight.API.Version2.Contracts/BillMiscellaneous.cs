namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bill of the miscellaneous layout.
    /// </summary>
    public class BillMiscellaneous : BillWithLines<BillMiscellaneousLine>
    {
    }
}
