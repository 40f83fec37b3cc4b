/*
 * Card kinds numbered from 1, so an unset 0 matches none.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ContactType
    {
        Customer = 1,
        Supplier = 2,
        Employee = 3,
        Other = 4
    }
}
