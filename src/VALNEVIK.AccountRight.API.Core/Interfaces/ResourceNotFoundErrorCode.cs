namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public enum ResourceNotFoundErrorCode
    {
        EntityIdInvalid = 3000
    }
}
