#region Using Statements

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

#endregion Using Statements

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Contains methods for selecting data from the repository.
    /// </summary>
    public class CustomListRepository : ReadableRepositoryEx<CustomList>
    {

        public CustomListRepository(IApiRequestLogWriter requestLogWriter) 
            : base(new CustomListRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
