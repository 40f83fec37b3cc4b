// Stand-in for Huxley's entity services: cards, jobs, categories, tax codes, accounts, currencies, custom fields and lists,
// comments, referral sources, shipping methods, payment methods, locations, roles, users, the company's details.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface ICompanyService : IServiceBase
    {
        /// <summary>The company's details (the CompanyInfo row with the record id); null when there is none.</summary>
        ICompany GetCompanyById(int id);
    }

    public interface ICardService : IBusinessObjectService<ICard>
    {
        ICustomer GetNewCustomer();

        ISupplier GetNewSupplier();

        IEmployee GetNewEmployee();

        /// <summary>A new bank account for an employee's pay, to add to the employee's PayAllocations.</summary>
        IEmployeePayAllocation GetNewEmployeePayAllocation();

        IPersonal GetNewPersonal();

        /// <summary>The photo of the card; null when it has none.</summary>
        ICardImage GetCardImage(int cardId);

        /// <summary>A new, unsaved photo of the card.</summary>
        ICardImage GetNewCardImage(int cardId);

        /// <summary>Saves the photo of its card (adds it or replaces the card's photo).</summary>
        void SetCardImage(ICardImage cardImage);

        void RemoveCardImage(ICardImage cardImage);
    }

    public interface IJobService : IBusinessObjectService<IJob>
    {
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

        /// <summary>The user with the record id; null when there is none.</summary>
        IUser GetItemById(int id);

        /// <summary>Saves a new user with the password, my.VALNEVIK identity, advisor flag and roles.</summary>
        IUser CreateNewUser(string userName, string password, string email, string mydotIdentity, bool isAdvisor, bool inviteUser,
            bool isOnlineAdministrator, IEnumerable<int> roleIds);

        /// <summary>Saves a new system user with the password.</summary>
        IUser CreateSystemUser(string userName, string password);

        /// <summary>Saves the changes of a user read from the service.</summary>
        void UpdateUser(IUser user, bool inviteUser);

        void MakeUserActive(string userName);

        void MakeUserInactive(string userName);
    }

    public interface ICurrencyService : IBusinessObjectService<ICurrency>
    {
    }

    public interface ICustomFieldService
    {
        IEnumerable<ICustomField> GetAllItems();

        IEnumerable<ICustomField> GetCustomFieldByType(CustomFieldType type);
    }

    public interface ICustomListService
    {
        /// <summary>The custom list of the type with the index (1 to 3 for cards, 0 to 2 for items).</summary>
        ICustomList GetCustomListByTypeIndex(CustomListType type, int index);
    }

    public interface ICustomListValueService : IBusinessObjectService<ICustomListValue>
    {
        IEnumerable<ICustomListValue> GetValuesByList(int customListId);

        /// <summary>A new, unsaved value of the custom list.</summary>
        ICustomListValue GetNewCustomListValue(int customListId);
    }

    public interface IPaymentMethodService
    {
        /// <summary>The PaymentMethod rows.</summary>
        IEnumerable<IPaymentMethod> GetAllPaymentMethods();
    }

    public interface IReferralSourceService : IBusinessObjectService<IReferralSource>
    {
    }

    public interface ICommentService : IBusinessObjectService<IComment>
    {
    }

    public interface IShippingMethodService : IBusinessObjectService<IShippingMethod>
    {
    }

    public interface ILocationService
    {
        /// <summary>The record id of the default location.</summary>
        int GetDefaultLocationId();
    }
}
