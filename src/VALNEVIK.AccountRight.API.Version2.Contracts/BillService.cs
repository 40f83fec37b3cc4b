namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bill of the service layout.
    /// </summary>
    public class BillService : BillWithLines<BillServiceLine>
    {
    }
}
