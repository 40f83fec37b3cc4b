namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bill of the professional layout.
    /// </summary>
    public class BillProfessional : BillWithLines<BillProfessionalLine>
    {
    }
}
