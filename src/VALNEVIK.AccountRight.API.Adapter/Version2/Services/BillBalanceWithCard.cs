/*
 * Bill balance that also carries a card id.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2.Services
{
    public class BillBalanceWithCard : BillBalance
    {
        public int CardId { get; set; }
    }
}
