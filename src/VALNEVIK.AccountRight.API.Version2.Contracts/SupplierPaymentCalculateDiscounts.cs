namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A request to work out the discounts of paying a supplier's bills on given dates.
    /// </summary>
    public class SupplierPaymentCalculateDiscounts : PaymentCalculateDiscounts<SupplierPaymentCalculateDiscountsItem>
    {
    }

    public class SupplierPaymentCalculateDiscountsItem : PaymentCalculateDiscountsItem
    {
        public SupplierPaymentCalculateDiscountsPurchase Purchase { get; set; }
    }

    public class SupplierPaymentCalculateDiscountsResponse : PaymentCalculateDiscountsResponse<SupplierPaymentCalculateDiscountsResponseItem>
    {
    }

    /// <summary>
    /// The discount of paying a bill on the payment date.
    /// </summary>
    public class SupplierPaymentCalculateDiscountsResponseItem : PaymentCalculateDiscountsResponseItem
    {
        public SupplierPaymentCalculateDiscountsPurchase Purchase { get; set; }
    }
}
