/*
 * Three string constants, each equal to its own member name, naming order-event properties.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    static class OrderEventPropertyNames
    {
        public const string CreatedByScreen = "CreatedByScreen";
        public const string Layout = "Layout";
        public const string IsTaxInclusiveOnScreen = "IsTaxInclusiveOnScreen";
    }
}
