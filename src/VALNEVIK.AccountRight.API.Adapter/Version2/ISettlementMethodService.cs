using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Provides methods for making use of payment method data
    /// </summary>
    public interface ISettlementMethodService
    {
        /// <summary>
        /// Adds the specified settlement context to the payment method data.
        /// </summary>
        /// <param name="settlementContext">The payment context.</param>
        ISettlementMethodService AddPaymentContext(System.Action<PaymentContext> settlementContext);

        /// <summary>
        /// Enables validation of the payment method data.
        /// </summary>
        ISettlementMethodService WithValidation();

        /// <summary>
        /// Builds the specified payment container.
        /// </summary>
        /// <param name="receivePaymentContainer">The payment container.</param>
        void BuildPaymentContainer(IReceivePaymentContainer receivePaymentContainer);
    }
}
