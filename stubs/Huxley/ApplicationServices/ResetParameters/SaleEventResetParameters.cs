// Stand-in for Huxley's reset parameters of a sale event container: what a new sale is prepared from.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters
{
    public class SaleEventResetParameters
    {
        /// <summary>The sale order an invoice is made from (LoadingAction InvoiceFromSaleOrder).</summary>
        public ISaleOrder SaleOrder { get; set; }

        public SaleEventContainerLoadingAction LoadingAction { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    public enum SaleEventContainerLoadingAction
    {
        /// <summary>A new, empty sale.</summary>
        NewSale = 0,

        /// <summary>A new invoice made from a sale order.</summary>
        InvoiceFromSaleOrder = 1
    }
}
