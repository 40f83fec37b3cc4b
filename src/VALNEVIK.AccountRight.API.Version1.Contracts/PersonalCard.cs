/*
 * A Contact subtype that adds no fields of its own.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class PersonalCard : Contact
    {
    }
}
