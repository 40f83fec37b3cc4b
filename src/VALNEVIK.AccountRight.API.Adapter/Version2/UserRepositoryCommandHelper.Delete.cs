using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class UserRepositoryCommandHelper
    {
        /// <summary>
        /// Users are made inactive (IsActive false), not deleted: the user repository offers no delete.
        /// </summary>
        public void Delete(IApiCompanyFile companyFile, OperationContext context, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // Every call throws. Callers must save the user with IsActive false instead.
            throw new NotSupportedException("A user of the company file is not deleted: make the user inactive.");
        }
    }
}
