/*
 * Adds no members to CardLink. It gives supplier references their own type.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class SupplierLink : CardLink
    {

    }
}
