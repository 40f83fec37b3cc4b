namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The quantity of an inventoried item on hand at one location.
    /// </summary>
    public class ItemLocationDetails
    {
        public LocationLink Location { get; set; }

        public double QuantityOnHand { get; set; }
    }
}
