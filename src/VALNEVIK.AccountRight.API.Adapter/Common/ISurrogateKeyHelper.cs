/*
 * Declares the lookups that turn API keys (UIDs, codes, names and display IDs) into company file
 * record ids and lookup objects, and back again. Batch methods take an array of UIDs and return a
 * dictionary keyed by them, while single lookups return a nullable id. Several methods return
 * entities or DTOs instead, such as cards, currencies, and sale and purchase orders. The CardType
 * alias makes CardType here mean the Huxley API entities type.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    using System;
    using System.Collections.Generic;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;

    public interface ISurrogateKeyHelper
    {
        /// <summary>
        /// Keyed by the UIDs passed in; because the parameter is params, a single UID can be passed
        /// without building an array.
        /// </summary>
        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetAccountsKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgAccountSurrogateKey);

        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IPayrollCategoryLookup> GetPayrollCategoryKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgPayrollCategoriesSurrogateKey);

        /// <summary>
        /// The same lookups as the map above, but keyed by record id rather than UID.
        /// </summary>
        IDictionary<int, VALNEVIK.AccountRight.API.Adapter.Common.IPayrollCategoryLookup> GetPayrollCategoryKeysMapById(ApiCompanyFile accountRightCompanyFile, params Guid[] rgPayrollCategoriesSurrogateKey);

        int? GetPayrollCategoryId(ApiCompanyFile companyFile, Guid payrollCategoryGuid);

        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetCategoriesKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgCategorySurrogateKey);

        /// <summary>
        /// Takes a noStockOnly flag; the overload below leaves it out and takes its UIDs as params.
        /// </summary>
        IDictionary<Guid, IItemLookup> GetItemsKeysMap(ApiCompanyFile cf, bool noStockOnly, Guid[] guids);

        IDictionary<Guid, IItemLookup> GetItemsKeysMap(ApiCompanyFile cf, params Guid[] guids);

        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetJobsKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgJobSurrogateKeys);

        /// <summary>
        /// Returns the whole accounting property entity, not just a year number.
        /// </summary>
        AccountingPropertyEntity GetCurrentFiscalYear(ApiCompanyFile accountRightCompanyFile);

        int? GetAccountId(ApiCompanyFile accountRightCompanyFile, Guid rgAccountSurrogateKey);

        /// <summary>
        /// The single and batch forms share a name; the batch form returns a dictionary keyed by
        /// UID.
        /// </summary>
        IAccountLookup GetAccountLookup(ApiCompanyFile accountRightCompanyFile, Guid key);

        IDictionary<Guid, IAccountLookup> GetAccountLookup(ApiCompanyFile accountRightCompanyFile, params Guid[] keys);

        int? GetTaxCodeId(ApiCompanyFile accountRightCompanyFile, Guid rgTaxCodeSurrogateKey);

        /// <summary>
        /// These lookups key on text rather than on a UID.
        /// </summary>
        int? GetPaymentMethodId(ApiCompanyFile companyFile, string method);

        /// <summary>
        /// isAutoInsert defaults to false here; SurrogateKeyHelperReferralSources forwards its own
        /// flags to this parameter.
        /// </summary>
        int? GetReferralSourceId(ApiCompanyFile companyFile, string referralSource, bool isAutoInsert = false);

        int? GetCommentId(ApiCompanyFile accountRightCompanyFile, string commentString, bool isAutoInsert = false);

        int? GetShippingMethodId(ApiCompanyFile accountRightCompanyFile, string shippingMethod, bool isAutoInsert = false);

        /// <summary>
        /// Takes a nullable transaction UID and the business event type to look under.
        /// </summary>
        Guid? GetBusinessEventUidByTransactionUid(ApiCompanyFile companyFile, Guid? transactionUid, BusinessEventOfType busEvtOfType);

        /// <summary>
        /// The reverse direction: a record id to a UID, returned as a plain Guid.
        /// </summary>
        Guid GetBusinessEventUid(ApiCompanyFile companyFile, int id);

        IDictionary<Guid, int> GetBusinessEventIds(ApiCompanyFile companyFile, Guid[] uIDs);

        /// <summary>
        /// Each tuple holds the record id and the nullable foreign currency id.
        /// </summary>
        IDictionary<Guid, Tuple<int, int?>> GetBusinessEventIdsWithForeignCurrencyId(ApiCompanyFile companyFile, Guid[] uIDs);

        IDictionary<Guid, int> GetSaleOrderIds(ApiCompanyFile companyFile, Guid[] uIDs);

        IDictionary<Guid, Tuple<int, int?>> GetSaleOrderIdsWithForeignCurrencyId(ApiCompanyFile companyFile, Guid[] uIDs);

        IDictionary<Guid, int> GetPurchaseOrderIds(ApiCompanyFile companyFile, Guid[] uIDs);

        IDictionary<Guid, Tuple<int, int?>> GetPurchaseOrderIdsWithForeignCurrencyId(ApiCompanyFile companyFile, Guid[] uIDs);

        /// <summary>
        /// The foreign flag defaults to false, as it does in GetPurchaseOrderDtos below.
        /// </summary>
        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.SaleOrderDto> GetSaleOrderDtos(ApiCompanyFile companyFile, Guid[] uIDs, bool foreign = false);

        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.BusinessEventDto> GetBusinessEventDtos(ApiCompanyFile companyFile, Guid[] uIDs);

        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.PurchaseOrderWithBalanceDto> GetPurchaseOrderDtos(ApiCompanyFile companyFile, Guid[] uIDs, bool foreign = false);

        /// <summary>
        /// GetCard is overloaded by UID and by record id.
        /// </summary>
        CardEntity GetCard(ApiCompanyFile companyFile, Guid cardSurrogateKey);

        CardEntity GetCard(ApiCompanyFile companyFile, int cardId);

        /// <summary>
        /// cardIdentifier is optional and defaults to null.
        /// </summary>
        CardEntity GetSupplier(ApiCompanyFile companyFile, Guid cardUid, string cardIdentifier = null);

        CardEntity GetCustomer(ApiCompanyFile companyFile, Guid cardUid, string cardIdentifier = null);

        /// <summary>
        /// Looked up by UID and identifier; cardType is optional.
        /// </summary>
        CardDetailsDto GetCardDetails(ApiCompanyFile companyFile, Guid uid, string identifier, CardType cardType = default(CardType));

        string GetDefaultShippingAddress(ApiCompanyFile apiCompanyFile, int cardId);

        CardLinkDto GetBusinessEventCard(ApiCompanyFile apiCompanyFile, Guid businessEventUid);

        /// <summary>
        /// The batch form of GetBusinessEventCard, keyed by business event UID.
        /// </summary>
        IDictionary<Guid, CardLinkDto> GetBusinessEventCards(ApiCompanyFile companyFile, Guid[] businessEventUids);

        /// <summary>The purchase order of the UID (its status, supplier and layout); null when there is none.</summary>
        VALNEVIK.AccountRight.API.Adapter.Common.DTOs.PurchaseOrderQueryDto GetPurchaseOrderDto(ApiCompanyFile companyFile, Guid uid);

        /// <summary>
        /// GetActivityUid and GetActivityId convert between record id and UID.
        /// </summary>
        Guid GetActivityUid(ApiCompanyFile companyFile, int id);

        int? GetActivityId(ApiCompanyFile companyFile, Guid activityGuid);

        /// <summary>
        /// Two overloads: one keyed by UID and one keyed by display ID string.
        /// </summary>
        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetContactKeysMap(ApiCompanyFile cf, Guid[] guids, CardType cardType = default(CardType));

        IDictionary<string, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetContactKeysMap(ApiCompanyFile cf, string[] displayIds, CardType cardType = default(CardType));

        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetActivitiesKeysMap(ApiCompanyFile cf, Guid[] guids);

        /// <summary>
        /// The four-argument form also takes the card identifier and an optional card type; the
        /// other form uses the UID alone.
        /// </summary>
        int? GetCardId(ApiCompanyFile accountRightCompanyFile, Guid cardUid, string cardIdentifier, CardType cardType = default(CardType));

        int? GetCardId(ApiCompanyFile accountRightCompanyFile, Guid cardUid);

        int? GetJobId(ApiCompanyFile accountRightCompanyFile, Guid jobSurrogateKey);

        int? GetLocationId(ApiCompanyFile accountRightCompanyFile, Guid locationSurrogateKey);

        int? GetCategoryId(ApiCompanyFile accountRightCompanyFile, Guid categorySurrogateKey);

        /// <summary>
        /// Reports whether tax tables are loaded in the company file.
        /// </summary>
        bool TaxTablesLoaded(ApiCompanyFile accountRightCompanyFile);

        int? GetEmploymentClassificationIdByUid(ApiCompanyFile cf, Guid guid);

        int? GetTaxTableIdByUid(ApiCompanyFile cf, Guid guid);

        int? GetSuperFundId(ApiCompanyFile cf, Guid guid);

        /// <summary>
        /// Takes whether the item is inventoried.
        /// </summary>
        int? GetDefaultLocationId(ApiCompanyFile companyFile, bool isInventoried);

        /// <summary>
        /// Returns role lookups keyed by UID, each carrying the system role fields.
        /// </summary>
        IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IRoleLookup> GetRoleIds(ApiCompanyFile companyFile, Guid[] uIDs);

        /// <summary>
        /// Currencies can be found either by UID or by currency code.
        /// </summary>
        CurrencyDto GetCurrencyByUid(ApiCompanyFile companyFile, Guid currencyUid);

        CurrencyDto GetCurrencyByCode(ApiCompanyFile companyFile, string currencyCode);

        IDictionary<Guid, ILocationLookup> GetLocationKeysMap(ApiCompanyFile apiCompanyFile, Guid[] guids);

        bool HasMultipleLocations(ApiCompanyFile apiCompanyFile);

        /// <summary>The average cost of the item on hand (its value on hand over its quantity on hand); 0 when none is on hand.</summary>
        decimal GetAverageCostOfItem(ApiCompanyFile companyFile, Guid itemUid);

        /// <summary>
        /// The single-UID counterpart of GetBusinessEventIds, returning a nullable id.
        /// </summary>
        int? GetBusinessEventId(ApiCompanyFile companyFile, Guid uId);
    }
}
