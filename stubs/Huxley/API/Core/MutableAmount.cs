// Stand-in for Huxley's mutable amount: an amount of a business object (a line's total, a unit price) that callers set
// through its Value. The API's Money is one.
namespace VALNEVIK.Huxley.API.Core
{
    public interface IMutableAmount
    {
        decimal Value { get; set; }
    }
}
