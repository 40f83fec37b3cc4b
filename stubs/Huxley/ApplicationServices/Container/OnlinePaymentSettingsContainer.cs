// Stand-in for Huxley's online payment settings container (a cloud company file's online invoice payment settings)
// and its container service.
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class OnlinePaymentSettingsContainer : IOnlinePaymentSettingsContainer
    {
        public OnlinePaymentsRegistrationStatus OnlinePaymentsRegistrationStatus { get; set; }

        public bool? OipMerchantDefault { get; set; }

        public bool OipBpayMerchantDefault { get; set; }

        public CustomerPaymentSurchargingRegistrationStatus OipSurchargeToggle { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The company file's online invoice payment settings: the defaults of a new sale's online payment options.</summary>
    public interface IOnlinePaymentSettingsContainer
    {
        OnlinePaymentsRegistrationStatus OnlinePaymentsRegistrationStatus { get; }

        /// <summary>Whether a new sale accepts online card payments; null for not set.</summary>
        bool? OipMerchantDefault { get; }

        /// <summary>Whether a new sale can be paid by BPAY.</summary>
        bool OipBpayMerchantDefault { get; }

        /// <summary>Whether online payments carry a surcharge.</summary>
        CustomerPaymentSurchargingRegistrationStatus OipSurchargeToggle { get; }
    }

    public interface IOnlinePaymentSettingsContainerService
    {
        IOnlinePaymentSettingsContainer GetOnlinePaymentSettingsContainer();
    }
}
