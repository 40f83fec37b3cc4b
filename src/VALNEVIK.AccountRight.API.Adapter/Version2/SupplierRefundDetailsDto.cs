/*
 * Refund card and method fields nested in SupplierPaymentDetailsDto. MapEntity creates
 * SupplierRefundDetails from them only when PaymentDetailsId is non-null; otherwise the entity's
 * Refund stays null.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierRefundDetailsDto
    {
        public string CardNumber { get; set; }
        public string NameOnCard { get; set; }
        public string Notes { get; set; }
        public string PaymentMethod { get; set; }
        public int? PaymentDetailsId { get; set; }
    }
}
