/*
 * Card types with fixed codes; All (0) is also what an unset ContactType property reads.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public enum ContactType
    {
        All = 0,
        Customer = 1,
        Supplier = 2,
        Employee = 3,
        PersonalContact = 4
    }
}
