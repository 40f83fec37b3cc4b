/*
 * Two activity states; Chargeable is 0, so it is the default.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ActivityStatus
    {
        Chargeable,
        NonChargeable
    }
}
