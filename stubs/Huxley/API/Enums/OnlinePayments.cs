// Stand-in for Huxley's online invoice payment enumerations: whether the company file is registered for online
// payments, whether surcharging is on, and how a sale can be paid online (a sale's OnlinePaymentMethod number).
namespace VALNEVIK.Huxley.API.Enums.OnlinePayments
{
    public enum OnlinePaymentsRegistrationStatus
    {
        NotRegistered = 0,
        Pending = 1,
        AccountRightCloudRegistered = 2
    }

    public enum CustomerPaymentSurchargingRegistrationStatus
    {
        Inactive = 0,
        Active = 1
    }

    /// <summary>How a sale can be paid online (BusinessEvent.OnlinePaymentMethod).</summary>
    public enum OnlineOption
    {
        DoNotAcceptOnlinePayments = 0,
        AcceptOnlineCardPayments = 1
    }
}
