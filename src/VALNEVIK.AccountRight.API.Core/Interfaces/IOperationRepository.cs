namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository of an operation: a request that the company file carries out, answered with a response.
    /// </summary>
    public interface IOperationRepository<TCompanyFile, TRequest, TResponse>
    {
        TResponse Execute(TCompanyFile companyFile, TRequest request);
    }
}
