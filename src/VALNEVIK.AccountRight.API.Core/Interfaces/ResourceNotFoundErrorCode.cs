namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public enum ResourceNotFoundErrorCode
    {
        EntityIdInvalid = 3000,
        FoundNoResults = 3001
    }
}
