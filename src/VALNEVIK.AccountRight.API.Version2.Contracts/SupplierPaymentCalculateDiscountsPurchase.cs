using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The purchase an item of a supplier payment discount calculation is about.
    /// </summary>
    public class SupplierPaymentCalculateDiscountsPurchase
    {
        public Guid UID { get; set; }
    }
}
