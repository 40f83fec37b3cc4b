// Stand-in for Huxley's payment method (how a card pays: cash, cheque, a credit card, ...).
namespace VALNEVIK.Huxley.API.Entities
{
    public interface IPaymentMethod
    {
        int Id { get; }

        string Description { get; }
    }
}
