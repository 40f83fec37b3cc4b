/*
 * Two actions: Subscribe (value 0) and UnSubscribe (value 1).
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum RegistrationAction
    {
        Subscribe,
        UnSubscribe
    }
}
