namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a transaction as a request names it: RowID is the line's record id (0 for a new line), RowVersion its change counter.
    /// </summary>
    public class LineRowVersion
    {
        public int RowID { get; set; }

        public long RowVersion { get; set; }
    }
}
