/*
 * Supplier payment terms. MapEntity casts PaymentIsDue to TermsPaymentType and reads a null
 * VolumeDiscount as 0.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierTermsDto
    {
        public int BalanceDueDate { get; set; }
        public int DiscountDate { get; set; }
        public double DiscountForEarlyPayment { get; set; }
        public short PaymentIsDue { get; set; }
        public double? VolumeDiscount { get; set; }
    }
}
