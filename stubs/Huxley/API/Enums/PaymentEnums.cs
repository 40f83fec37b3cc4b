// Stand-in for Huxley's enumerations of customer payments: the kind of a receive payment's line (its
// BusinessEventLine.Type), how often the company reports GST (its BASLinkOption row), and the detailed types of account a
// payment can be deposited to (Account.SubAcctType codes).
namespace VALNEVIK.Huxley.API.Enums
{
    public enum CustomerPaymentItemType
    {
        SaleEvent = 43,
        SaleOrder = 44
    }

    public enum SubAccountType
    {
        Bank = 1,
        CreditCard = 6
    }

    public enum BASGSTReportinFreq
    {
        NotRegistered = 4,
        NotReporting = 5
    }
}
