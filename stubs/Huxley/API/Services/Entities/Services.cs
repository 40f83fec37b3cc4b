// Stand-in for Huxley's entity services: cards, categories, tax codes, accounts, roles, users, preferences, settings.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface ICardService : IBusinessObjectService<ICard>
    {
        ICustomer GetNewCustomer();

        ISupplier GetNewSupplier();

        IEmployee GetNewEmployee();

        IPersonal GetNewPersonal();
    }

    public interface ICategoryService : IBusinessObjectService<ICategory>
    {
    }

    public interface ITaxCodeService : IBusinessObjectService<ITaxCode>
    {
    }

    public interface IAccountService : IBusinessObjectService<IAccount>
    {
        IAccountBankDetail GetNewAccountBankDetail();
    }

    public interface IRoleService
    {
        IEnumerable<IRoleEntitlement> GetEntitlementsForRoles(IEnumerable<int> roleIds);
    }

    public interface IUserService
    {
        /// <summary>The live login session with the id for the user; null when there is none.</summary>
        ILoginSession GetLoginSession(Guid sessionId, string userName);
    }

    public interface ICompanyPreferencesService
    {
        ICompanyPreferences GetPreferences();
    }

    public interface ICompanySettingsService
    {
        ICompanySettings GetSettings();
    }
}
