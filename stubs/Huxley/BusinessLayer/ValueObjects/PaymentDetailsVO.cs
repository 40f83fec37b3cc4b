// Stand-in for Huxley's payment details value object of a receive payment: the payment method used
// (BusinessEvent.PaymentMethodId).
namespace VALNEVIK.Huxley.BusinessLayer.ValueObjects
{
    public class PaymentDetailsVO
    {
        /// <summary>PaymentMethod record id; null for none.</summary>
        public int? PaymentMethodId { get; set; }
    }
}
