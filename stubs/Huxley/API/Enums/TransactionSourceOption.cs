// Stand-in for Huxley's TransactionSourceOption: how the money of a payment, refund, receipt or spend was moved
// (BusinessEvent.TransactionSource); members callers use only.
namespace VALNEVIK.Huxley.API.Enums
{
    public enum TransactionSourceOption
    {
        Cheque = 1,
        TransferReceipt = 2,
        Manual = 3,
        Bundled = 4
    }
}
