// Stand-in for Huxley's payment details value object: how a payment or receipt was made (its payment method).
namespace VALNEVIK.Huxley.BusinessLayer.ValueObjects
{
    public class PaymentDetailsVO
    {
        /// <summary>The record id of the PaymentMethod row.</summary>
        public int PaymentMethodId { get; set; }
    }
}
