/*
 * Resolves external Guid keys, and in a few cases description text, to the integer record ids and
 * small lookup objects of company-file records, plus a few reverse lookups from record id to Uid.
 * Nearly every public method follows one pattern: open a fresh ApiAdapter for the given
 * ApiCompanyFile in a using block, build a QuerySpec query that filters on the key or keys,
 * restrict the fetched columns with Include, then project the fetched entities into a dictionary
 * keyed by Uid, a single id, or a DTO. Most batch methods return an empty dictionary for empty
 * input before any adapter is opened. The referral source, comment and shipping method lookups can
 * insert a missing record through a service. The only state kept between calls is the lazily
 * cached default location id.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Enums.Payroll;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.ValueObjects;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using SD.LLBLGen.Pro.QuerySpec.Adapter;
    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;

    public partial class SurrogateKeyHelper : ISurrogateKeyHelper
    {
        /// <summary>
        /// Maps each requested account Uid to an AccountLookup holding its record id, Uid and
        /// header flag. The keys are deduplicated before they go into the IN clause, and Include
        /// limits the fetched columns to those three. A Uid with no matching account is left out of
        /// the result, so callers need TryGetValue rather than the indexer.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetAccountsKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgAccountSurrogateKey)
        {
            // Empty input returns an empty map without opening an adapter, so no query is sent.
            if (rgAccountSurrogateKey.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup>();
            }

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Account
                    .Where(AccountFields.Uid.In(rgAccountSurrogateKey.Distinct()))
                    .Include(AccountFields.RecordId, AccountFields.Uid, AccountFields.IsHeader);

                // A null Uid on a row becomes Guid.Empty through GetValueOrDefault. ToDictionary
                // throws if two rows produce the same key.
                return adapter
                .FetchQueryEntity<AccountEntity>(cmd)
                .ToDictionary(
                    k => k.Uid.GetValueOrDefault(),
                    v => (VALNEVIK.AccountRight.API.Adapter.Common.ILookup)new AccountLookup { Id = v.RecordId, UID = v.Uid.GetValueOrDefault(), IsHeader = v.IsHeader });
            }
        }

        /// <summary>
        /// Keys the payroll category lookups by Uid. GetPayrollCategoryKeysMapById returns the same
        /// lookups keyed by record id, and both are built by GetPayrollCategories.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IPayrollCategoryLookup> GetPayrollCategoryKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgPayrollCategoriesSurrogateKey)
        {
            if (rgPayrollCategoriesSurrogateKey.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IPayrollCategoryLookup>();
            }

            return GetPayrollCategories(accountRightCompanyFile, rgPayrollCategoriesSurrogateKey).ToDictionary(
                    k => k.UID,
                    v => v);
        }

        /// <summary>
        /// The input is still a list of Uids; only the dictionary key changes. For example, a
        /// category with Uid G and RecordId 7 appears under key 7 here and under key G in
        /// GetPayrollCategoryKeysMap.
        /// </summary>
        public IDictionary<int, VALNEVIK.AccountRight.API.Adapter.Common.IPayrollCategoryLookup> GetPayrollCategoryKeysMapById(ApiCompanyFile accountRightCompanyFile, params Guid[] rgPayrollCategoriesSurrogateKey)
        {
            if (rgPayrollCategoriesSurrogateKey.IsEmpty())
            {
                return new Dictionary<int, VALNEVIK.AccountRight.API.Adapter.Common.IPayrollCategoryLookup>();
            }

            return GetPayrollCategories(accountRightCompanyFile, rgPayrollCategoriesSurrogateKey).ToDictionary(
                    k => k.Id,
                    v => v);
        }

        /// <summary>
        /// Returns the record id of the one payroll category with this Uid. Single throws
        /// InvalidOperationException when no row or more than one row matches, so a missing
        /// category surfaces as an exception rather than as null.
        /// </summary>
        public int? GetPayrollCategoryId(ApiCompanyFile companyFile, Guid payrollCategoryGuid)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .PayrollCategory
                    .Where(PayrollCategoryFields.Uid == payrollCategoryGuid)
                    .Include(PayrollCategoryFields.RecordId);

                return adapter
                    .FetchQueryEntity<PayrollCategoryEntity>(cmd)
                    .Select(entity => entity.RecordId)
                    .Single();
            }
        }

        /// <summary>
        /// Shared query behind both payroll map methods. It fetches the type, wage, calculation and
        /// rate columns and projects each row to a PayrollCategoryLookup. Type is cast to
        /// PayrollCategoryType, and PayRate becomes an HourlyWagesPayRate only when it has a value,
        /// otherwise null. Unlike the account lookup, the Uid list goes into the IN clause without
        /// Distinct.
        /// </summary>
        private static IEnumerable<VALNEVIK.AccountRight.API.Adapter.Common.IPayrollCategoryLookup> GetPayrollCategories(ApiCompanyFile accountRightCompanyFile, params Guid[] rgPayrollCategoriesSurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .PayrollCategory
                    .Where(PayrollCategoryFields.Uid.In(rgPayrollCategoriesSurrogateKey))
                    .Include(PayrollCategoryFields.RecordId, PayrollCategoryFields.Type, PayrollCategoryFields.WageType, PayrollCategoryFields.CalculationBasis, PayrollCategoryFields.IsSystem, PayrollCategoryFields.Uid, PayrollCategoryFields.PayRateMultiplier, PayrollCategoryFields.FixedHourlyPayRate, PayrollCategoryFields.PayRate);

                return adapter.FetchQueryEntity<PayrollCategoryEntity>(cmd)
                    .Select(v => new PayrollCategoryLookup
                    {
                        Id = v.RecordId,
                        UID = v.Uid.GetValueOrDefault(),
                        Type = (PayrollCategoryType)v.Type,
                        WageType = v.WageType,
                        CalculationBasis = v.CalculationBasis,
                        IsSystem = v.IsSystem,
                        PayRate = v.PayRate.HasValue ? (HourlyWagesPayRate?) v.PayRate.Value : null,
                        RegularRateMultiplier = v.PayRateMultiplier,
                        FixedHourlyPayRate = v.FixedHourlyPayRate
                    });
            }
        }

        /// <summary>
        /// Same pattern as the account map, using a plain Lookup that carries only the record id
        /// and the Uid.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetCategoriesKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgCategorySurrogateKey)
        {
            if (rgCategorySurrogateKey.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup>();
            }

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Category
                    .Where(CategoryFields.Uid.In(rgCategorySurrogateKey))
                    .Include(CategoryFields.RecordId, CategoryFields.Uid);

                return adapter
                .FetchQueryEntity<CategoryEntity>(cmd)
                .ToDictionary(
                    k => k.Uid.GetValueOrDefault(),
                    v => (VALNEVIK.AccountRight.API.Adapter.Common.ILookup)new Lookup { Id = v.RecordId, UID = v.Uid.GetValueOrDefault() });
            }
        }

        /// <summary>
        /// When noStockOnly is true, only active items whose IsInventoried flag is false are
        /// returned. Otherwise every item with a requested Uid is returned. Both branches add the
        /// taxable purchase and sale columns, which InternalGetItemsKeysMap reads for the lookup
        /// and for the purchase override check.
        /// </summary>
        public IDictionary<Guid, IItemLookup> GetItemsKeysMap(ApiCompanyFile cf, bool noStockOnly, Guid[] guids)
        {
            if (guids.IsEmpty())
            {
                return new Dictionary<Guid, IItemLookup>();
            }

            return InternalGetItemsKeysMap(cf, cs =>
            {
                if (noStockOnly)
                {
                    return cs
                        .Where(TransactableFields.Uid.In(guids)
                        .And(TransactableFields.IsActive == true)
                        .And(TransactableFields.IsInventoried == false))
                        .Include(TransactableFields.TaxablePurchase, TransactableFields.TaxablePurchaseId, TransactableFields.TaxableSale, TransactableFields.TaxableSaleId);
                }

                // The map from InternalGetItemsKeysMap is rebuilt from its values keyed by each
                // lookup's UID. That UID is the same key, so the only effect is exposing the
                // values as IItemLookup.
                return cs.Where(TransactableFields.Uid.In(guids))
                    .Include(TransactableFields.TaxablePurchase, TransactableFields.TaxablePurchaseId, TransactableFields.TaxableSale, TransactableFields.TaxableSaleId);
            }).Values.ToDictionary(k => k.UID, v => (IItemLookup)v);
        }

        /// <summary>
        /// Unfiltered variant that returns the concrete ItemLookup type. It selects items by Uid
        /// alone, with no active or inventory condition.
        /// </summary>
        public IDictionary<Guid, ItemLookup> GetItemsKeysMap(ApiCompanyFile cf, params Guid[] guids)
        {
            if (guids.IsEmpty())
            {
                return new Dictionary<Guid, ItemLookup>();
            }

            return InternalGetItemsKeysMap(cf, cs => cs.Where(TransactableFields.Uid.In(guids)).Include(TransactableFields.TaxablePurchase, TransactableFields.TaxablePurchaseId, TransactableFields.TaxableSale, TransactableFields.TaxableSaleId));
        }

        /// <summary>
        /// The caller's function f supplies the WHERE clause and its own columns. This method then
        /// adds Uid and IsInventoried and a left join to account tax codes, so an item with no
        /// matching tax code row is still returned.
        /// </summary>
        private IDictionary<Guid, ItemLookup> InternalGetItemsKeysMap(ApiCompanyFile cf, Func<EntityQuery<TransactableEntity>, EntityQuery<TransactableEntity>> f)
        {
            using (var adapter = new ApiAdapter(cf))
            {
                var q = new QueryFactory();
                // Used only as the Code value compared in the tax code subquery below.
                int TaxStandardRate = 1;

                // Join condition: the account tax code row must belong to the item's default
                // expense account and have no tax table. Its tax code must also be either the
                // item's own purchase tax code or the record id of the tax code whose Code equals
                // TaxStandardRate. Because the join is a LEFT join, a failed condition means no
                // joined data; the item itself is not dropped.
                var whereCls = new PredicateExpression(AccountTaxCodeFields.AccountId == TransactableFields.BuyingDefaultExpenseAccountId)
                .AddWithAnd(AccountTaxCodeFields.TaxTableId == null)
                .AddWithAnd(new PredicateExpression(
                               new PredicateExpression(
                                   AccountTaxCodeFields.TaxCodeId == TransactableFields.TaxablePurchaseId)
                               .AddWithOr(new PredicateExpression(AccountTaxCodeFields.TaxCodeId == q.TaxCode.Where(TaxCodeFields.Code == TaxStandardRate).Select(TaxCodeFields.RecordId)))));

                // f must return a query on the Transactable set it was given, and the Include here
                // adds to the columns the caller already chose.
                var cmd = f(q.Transactable).Include(TransactableFields.Uid, TransactableFields.IsInventoried)
                    .From(QueryTarget.LeftJoin(q.AccountTaxCode).On(whereCls));

                // TaxablePurchaseOverride is true when the item's purchase tax code matches
                // neither the joined account tax code nor the TaxCode reference. Example: purchase
                // id 5 with a joined TaxCodeId of 5 gives false. Purchase id 5 with neither
                // reference present compares 5 against null twice and gives true.
                return adapter.FetchQueryEntity<TransactableEntity>(cmd)
                              .ToDictionary(
                                  k => k.Uid.GetValueOrDefault(),
                                  v => new ItemLookup
                                  {
                                      Id = v.RecordId,
                                      UID = v.Uid.GetValueOrDefault(),
                                      TaxablePurchase = v.TaxablePurchase,
                                      TaxablePurchaseTaxCodeId = v.TaxablePurchaseId,
                                      TaxableSale = v.TaxableSale,
                                      TaxableSaleTaxCodeId = v.TaxableSaleId,
                                      IsInventoried = v.IsInventoried,
                                      TaxablePurchaseOverride = v.TaxablePurchaseId != v.AccountTaxCode?.TaxCodeId && v.TaxablePurchaseId != v.TaxCode?.RecordId,
                                  });
            }
        }

        /// <summary>
        /// Maps job Uids to JobLookup objects holding the record id and header flag. A Uid with no
        /// matching job is left out.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetJobsKeysMap(ApiCompanyFile accountRightCompanyFile, params Guid[] rgJobSurrogateKeys)
        {
            if (rgJobSurrogateKeys.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup>();
            }

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Job
                    .Where(JobFields.Uid.In(rgJobSurrogateKeys))
                    .Include(JobFields.RecordId, JobFields.IsHeader, JobFields.Uid);

                return adapter
                .FetchQueryEntity<JobEntity>(cmd)
                .ToDictionary(
                    k => k.Uid.GetValueOrDefault(),
                    v => (VALNEVIK.AccountRight.API.Adapter.Common.ILookup)new JobLookup { Id = v.RecordId, UID = v.Uid.GetValueOrDefault(), IsHeader = v.IsHeader });
            }
        }


        /// <summary>
        /// Fetches the accounting property row with only the current fiscal year and last fiscal
        /// month columns. Single requires exactly one such row, and zero or several rows throw
        /// InvalidOperationException. The query is built before the adapter opens because building
        /// it needs no connection.
        /// </summary>
        public AccountingPropertyEntity GetCurrentFiscalYear(ApiCompanyFile accountRightCompanyFile)
        {
            var q = new QueryFactory();
            var cmd = q.AccountingProperty.Include(
                AccountingPropertyFields.CurrentFiscalYear,
                AccountingPropertyFields.LastFiscalMonth);
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                return adapter.FetchQueryEntity<AccountingPropertyEntity>(cmd).Single();
            }
        }

        /// <summary>
        /// Delegates to the single-key account lookup. A missing account yields null through the
        /// null-conditional access.
        /// </summary>
        public int? GetAccountId(ApiCompanyFile accountRightCompanyFile, Guid rgAccountSurrogateKey)
        {
            return GetAccountLookup(accountRightCompanyFile, rgAccountSurrogateKey)?.Id;
        }

        /// <summary>
        /// Wraps the key in a one-element array so the batch query can be reused. TryGetValue turns
        /// a miss into null instead of a KeyNotFoundException.
        /// </summary>
        public IAccountLookup GetAccountLookup(ApiCompanyFile accountRightCompanyFile, Guid key)
        {
            return GetAccountLookup(accountRightCompanyFile, new[] { key }).TryGetValue(key, out var result) ? result : null;
        }

        /// <summary>
        /// Works like GetAccountsKeysMap but also fetches the account type into
        /// IAccountLookup.Type. It treats a null array the same as an empty one and returns an
        /// empty map without querying.
        /// </summary>
        public IDictionary<Guid, IAccountLookup> GetAccountLookup(ApiCompanyFile accountRightCompanyFile, params Guid[] keys)
        {
            if (keys == null || !keys.Any())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IAccountLookup>();
            }

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Account
                    .Where(AccountFields.Uid.In(keys.Distinct()))
                    .Include(AccountFields.RecordId, AccountFields.Uid, AccountFields.AcctType, AccountFields.IsHeader);

                return adapter
                .FetchQueryEntity<AccountEntity>(cmd)
                .ToDictionary(
                    a => a.Uid.GetValueOrDefault(),
                    a => (IAccountLookup)new AccountLookup { Id = a.RecordId, UID = a.Uid.GetValueOrDefault(), IsHeader = a.IsHeader, Type = a.AcctType });
            }
        }

        /// <summary>
        /// FirstOrDefault turns a missing tax code into null. The Uid column is fetched, but only
        /// the RecordId is returned.
        /// </summary>
        public int? GetTaxCodeId(ApiCompanyFile accountRightCompanyFile, Guid rgTaxCodeSurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .TaxCode
                    .Where(TaxCodeFields.Uid == rgTaxCodeSurrogateKey)
                    .Include(TaxCodeFields.RecordId, TaxCodeFields.Uid);

                return adapter.FetchQueryEntity<TaxCodeEntity>(cmd).FirstOrDefault()?.RecordId;
            }
        }

        /// <summary>
        /// Returns every tax code that has a Uid as a TaxLookup with its record id, Uid and code.
        /// The IsNotNull filter is what lets tce.Uid.Value below read the value without an
        /// InvalidOperationException.
        /// </summary>
        public IList<ITaxLookup> GetAllTaxInformation(ApiCompanyFile companyFile)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .TaxCode
                    .Where(TaxCodeFields.Uid.IsNotNull())
                    .Include(TaxCodeFields.Uid, TaxCodeFields.Code, TaxCodeFields.RecordId);

                return adapter.FetchQueryEntity<TaxCodeEntity>(cmd).Select(tce => new TaxLookup { Id = tce.RecordId, UID = tce.Uid.Value, TaxCode = tce.Code }).Cast<ITaxLookup>().ToList();
            }
        }

        /// <summary>
        /// Matches a payment method by exact description. Null, empty or whitespace-only input
        /// returns null before any query. The text is not trimmed here, unlike the referral,
        /// comment and shipping lookups, so surrounding spaces must match the stored value.
        /// </summary>
        public int? GetPaymentMethodId(ApiCompanyFile companyFile, string method)
        {
            if (string.IsNullOrWhiteSpace(method))
            {
                return null;
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .PaymentMethod
                    .Where(PaymentMethodFields.Description == method)
                    .Include(PaymentMethodFields.RecordId);

                return adapter.FetchQueryEntity<PaymentMethodEntity>(cmd).FirstOrDefault()?.RecordId;
            }
        }

        /// <summary>
        /// Finds a referral source by its trimmed description and returns the record id. When none
        /// exists, it returns null unless isAutoInsert is true. In that case it creates a new item
        /// with that description through IReferralSourceService and returns the Id of the inserted
        /// item. Example: "  Web " is trimmed to "Web" before both the lookup and the insert.
        /// </summary>
        public int? GetReferralSourceId(ApiCompanyFile companyFile, string referralSource, bool isAutoInsert = false)
        {
            if (string.IsNullOrWhiteSpace(referralSource))
            {
                return null;
            }

            // Trimming before the query means the lookup and any inserted description use the same
            // text.
            referralSource = referralSource.Trim();

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .ReferralSource
                    .Where(ReferralSourceFields.Description == referralSource)
                    .Include(ReferralSourceFields.RecordId);

                var referralObj = adapter.FetchQueryEntity<ReferralSourceEntity>(cmd).FirstOrDefault();
                if (referralObj == null)
                {
                    if (!isAutoInsert)
                    {
                        return null;
                    }

                    // The insert goes through the service layer rather than this adapter, and runs
                    // while the adapter from the using block is still open.
                    var referralService = companyFile.CreateService<IReferralSourceService>();
                    var referralSourceEntity = referralService.GetNewItem();
                    referralSourceEntity.Description = referralSource;
                    return referralService.InsertItem(referralSourceEntity).Id;
                }

                return referralObj.RecordId;
            }
        }

        /// <summary>
        /// Same find-or-insert flow as GetReferralSourceId, applied to comment records through
        /// ICommentService. Blank input returns null, and the text is trimmed before both the match
        /// and any insert.
        /// </summary>
        public int? GetCommentId(ApiCompanyFile accountRightCompanyFile, string commentString, bool isAutoInsert = false)
        {
            if (string.IsNullOrWhiteSpace(commentString))
            {
                return null;
            }

            commentString = commentString.Trim();

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Comment
                    .Where(CommentFields.Description == commentString)
                    .Include(CommentFields.RecordId, CommentFields.Description);

                var commentObj = adapter.FetchQueryEntity<CommentEntity>(cmd).FirstOrDefault();
                if (commentObj == null)
                {
                    if (!isAutoInsert)
                    {
                        return null;
                    }

                    var commentService = accountRightCompanyFile.CreateService<ICommentService>();
                    var commentEntity = commentService.GetNewItem();
                    commentEntity.Description = commentString;
                    return commentService.InsertItem(commentEntity).Id;
                }

                return commentObj.RecordId;
            }
        }

        /// <summary>
        /// Same find-or-insert flow again, applied to shipping methods through
        /// IShippingMethodService. Without isAutoInsert, an unknown method yields null.
        /// </summary>
        public int? GetShippingMethodId(ApiCompanyFile accountRightCompanyFile, string shippingMethod, bool isAutoInsert = false)
        {
            if (string.IsNullOrWhiteSpace(shippingMethod))
            {
                return null;
            }

            shippingMethod = shippingMethod.Trim();

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .ShippingMethod
                    .Where(ShippingMethodFields.Description == shippingMethod)
                    .Include(ShippingMethodFields.RecordId, ShippingMethodFields.Description);

                var shippingMethodObj = adapter.FetchQueryEntity<ShippingMethodEntity>(cmd).FirstOrDefault();
                if (shippingMethodObj == null)
                {
                    if (!isAutoInsert)
                    {
                        return null;
                    }

                    var shippingMethodService = accountRightCompanyFile.CreateService<IShippingMethodService>();
                    var shippingMethodEntity = shippingMethodService.GetNewItem();
                    shippingMethodEntity.Description = shippingMethod;
                    return shippingMethodService.InsertItem(shippingMethodEntity).Id;
                }

                return shippingMethodObj.RecordId;
            }
        }

        /// <summary>
        /// Returns the Uid of a business event of the given type that is linked to the transaction
        /// Uid. It returns null when the transaction Uid is null or when nothing matches. No
        /// ordering is applied, so if several events match, this query does not decide which Uid
        /// comes first.
        /// </summary>
        public Guid? GetBusinessEventUidByTransactionUid(ApiCompanyFile companyFile, Guid? transactionUid, BusinessEventOfType busEvtOfType)
        {
            if (!transactionUid.HasValue)
            {
                return null;
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .BusinessEvent
                    .Where(BusinessEventFields.Type == (int)busEvtOfType)
                    .AndWhere(BusinessEventFields.TransactionUid == transactionUid)
                    .Include(BusinessEventFields.Uid);

                // A null event Uid becomes Guid.Empty here, so a matching row can give Guid.Empty
                // rather than null.
                var guids = adapter
                        .FetchQueryEntity<BusinessEventEntity>(cmd)
                        .Select(entity => entity.Uid.GetValueOrDefault())
                        .ToList();

                if (!guids.Any())
                {
                    return null;
                }

                return guids.First();
            }
        }

        /// <summary>
        /// Reverse lookup from record id to Uid. Single throws when the id does not exist, and a
        /// null Uid on the row yields Guid.Empty.
        /// </summary>
        public Guid GetBusinessEventUid(ApiCompanyFile companyFile, int id)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .BusinessEvent
                    .Where(BusinessEventFields.RecordId == id)
                    .Include(BusinessEventFields.Uid);

                return adapter
                        .FetchQueryEntity<BusinessEventEntity>(cmd)
                        .Select(entity => entity.Uid.GetValueOrDefault())
                        .Single();
            }
        }

        // WARNING : Please avoid using this API since we do not do a UID null check.
        // Only use it when we only pass in a list of already UID values.
        public IDictionary<Guid, int> GetBusinessEventIds(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            // An empty array returns an empty map. A null array makes Any throw
            // ArgumentNullException.
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, int>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .BusinessEvent
                    .Where(BusinessEventFields.Uid.In(uIDs))
                    .Include(BusinessEventFields.RecordId, BusinessEventFields.Uid);

                // ToDictionary throws if two rows share a Uid, including two null Uids that both
                // become Guid.Empty.
                return adapter
                    .FetchQueryEntity<BusinessEventEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, int>(entity.Uid.GetValueOrDefault(), entity.RecordId))
                    .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        // WARNING : Please avoid using this API since we do not do a UID null check.
        // Only use it when we only pass in a list of already UID values.
        public IDictionary<Guid, Tuple<int, int?>> GetBusinessEventIdsWithForeignCurrencyId(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, Tuple<int, int?>>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .BusinessEvent
                    .Where(BusinessEventFields.Uid.In(uIDs))
                    .Include(BusinessEventFields.RecordId, BusinessEventFields.Uid, BusinessEventFields.ForeignCurrencyId);

                // Each value pairs the record id (Item1) with the foreign currency id (Item2).
                // Item2 is null when that column is null.
                return adapter
                    .FetchQueryEntity<BusinessEventEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, Tuple<int, int?>>(entity.Uid.GetValueOrDefault(), new Tuple<int, int?>(entity.RecordId, entity.ForeignCurrencyId)))
                    .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        // WARNING : Please avoid using this API since we do not do a UID null check.
        // Only use it when we only pass in a list of already UID values.
        public IDictionary<Guid, int> GetSaleOrderIds(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, int>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .SaleOrder
                    .Where(SaleOrderFields.Uid.In(uIDs))
                    .Include(SaleOrderFields.RecordId, SaleOrderFields.Uid);

                // Same Uid-to-record-id mapping as GetBusinessEventIds, applied to sale orders.
                return adapter
                    .FetchQueryEntity<SaleOrderEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, int>(entity.Uid.GetValueOrDefault(), entity.RecordId))
                    .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        // WARNING : Please avoid using this API since we do not do a UID null check.
        // Only use it when we only pass in a list of already UID values.
        public IDictionary<Guid, Tuple<int, int?>> GetSaleOrderIdsWithForeignCurrencyId(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, Tuple<int, int?>>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .SaleOrder
                    .Where(SaleOrderFields.Uid.In(uIDs))
                    .Include(SaleOrderFields.RecordId, SaleOrderFields.Uid, SaleOrderFields.ForeignCurrencyId);

                // Same tuple shape as the business event variant: record id first, then the
                // nullable foreign currency id.
                return adapter
                    .FetchQueryEntity<SaleOrderEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, Tuple<int, int?>>(entity.Uid.GetValueOrDefault(), new Tuple<int, int?>(entity.RecordId, entity.ForeignCurrencyId)))
                    .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        // WARNING : Please avoid using this API since we do not do a UID null check.
        // Only use it when we only pass in a list of already UID values.
        public IDictionary<Guid, int> GetSaleQuoteIds(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, int>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .SaleQuote
                    .Where(SaleQuoteFields.Uid.In(uIDs))
                    .Include(SaleQuoteFields.RecordId, SaleQuoteFields.Uid);

                // Same Uid-to-record-id mapping, applied to sale quotes.
                return adapter
                    .FetchQueryEntity<SaleQuoteEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, int>(entity.Uid.GetValueOrDefault(), entity.RecordId))
                    .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        /// <summary>
        /// Builds a predicate that pairs a purchase order with its property row named "Layout". It
        /// mirrors the per-row layout query that GetSaleOrderDtos runs for sale orders.
        /// </summary>
        private static IPredicateExpression BuildLayoutJoin()
        {
            return new PredicateExpression(
                            PurchaseOrderFields.RecordId == PurchaseOrderPropertyFields.PurchaseOrderId)
                                            .AddWithAnd(PurchaseOrderPropertyFields.Name == "Layout");
        }

        // WARNING : Please avoid using this API since we do not do a UID null check.
        // Only use it when we only pass in a list of already UID values.
        public IDictionary<Guid, int> GetPurchaseOrderIds(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, int>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .PurchaseOrder
                    .Where(PurchaseOrderFields.Uid.In(uIDs))
                    .Include(PurchaseOrderFields.RecordId, PurchaseOrderFields.Uid);

                // Same Uid-to-record-id mapping, applied to purchase orders.
                return adapter
                    .FetchQueryEntity<PurchaseOrderEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, int>(entity.Uid.GetValueOrDefault(), entity.RecordId))
                    .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        // WARNING : Please avoid using this API since we do not do a UID null check.
        // Only use it when we only pass in a list of already UID values.
        public IDictionary<Guid, Tuple<int, int?>> GetPurchaseOrderIdsWithForeignCurrencyId(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, Tuple<int, int?>>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .PurchaseOrder
                    .Where(PurchaseOrderFields.Uid.In(uIDs))
                    .Include(PurchaseOrderFields.RecordId, PurchaseOrderFields.Uid, PurchaseOrderFields.ForeignCurrencyId);

                // Record id plus nullable foreign currency id for each purchase order Uid.
                return adapter
                    .FetchQueryEntity<PurchaseOrderEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, Tuple<int, int?>>(entity.Uid.GetValueOrDefault(), new Tuple<int, int?>(entity.RecordId, entity.ForeignCurrencyId)))
                    .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        /// <summary>
        /// Builds one SaleOrderDto per requested sale order Uid. The foreign flag chooses which
        /// amount columns are fetched and which BalanceDue formula runs, so the two must stay in
        /// step. The foreign branch reads the Foreign columns, the local branch reads the plain
        /// ones, and both use AppliedAmount.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.SaleOrderDto> GetSaleOrderDtos(ApiCompanyFile companyFile, Guid[] uIDs, bool foreign = false)
        {
            if (uIDs.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.SaleOrderDto>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var q = new QueryFactory()
                    .SaleOrder
                    .Where(SaleOrderFields.Uid.In(uIDs));

                // BalanceDue is round(amount + tax, 2) minus applied minus allocated. Example:
                // 100.004 + 10.003 = 110.007, which rounds to 110.01; subtracting applied 30 and
                // allocated 10 gives 70.01. decimal.Round defaults to banker's rounding, so
                // 110.005 would round to 110.00.
                if (foreign)
                {
                    q = q.Include(SaleOrderFields.RecordId, SaleOrderFields.Uid, SaleOrderFields.CardId, SaleOrderFields.CachedAmountForeign, SaleOrderFields.CachedTaxAmountForeign, SaleOrderFields.AppliedAmount, SaleOrderFields.AllocatedAmountForeign);
                }
                else
                {
                    q = q.Include(SaleOrderFields.RecordId, SaleOrderFields.Uid, SaleOrderFields.CardId, SaleOrderFields.CachedAmount, SaleOrderFields.CachedTaxAmount, SaleOrderFields.AppliedAmount, SaleOrderFields.AllocatedAmount);
                }

                // Each row issues two more queries. GetCard opens its own adapter to resolve the
                // customer Uid, and the "Layout" property is read on this adapter. A missing card
                // leaves Customer.UID null, and a missing layout row leaves LayoutValue null.
                // Grouping by Uid and taking the first entry of each group means duplicate Uids do
                // not throw, unlike the plain ToDictionary maps.
                return adapter
                    .FetchQueryEntity<SaleOrderEntity>(q)
                    .Select(entity => new VALNEVIK.AccountRight.API.Adapter.Common.DTOs.SaleOrderDto
                        {
                            RecordId = entity.RecordId,
                            Uid = entity.Uid.GetValueOrDefault(),
                            CardId = entity.CardId,
                            Customer = new CardLinkDto { UID = GetCard(companyFile, entity.CardId)?.Uid },
                            LayoutValue = (LayoutType?)adapter.FetchQueryEntity(new QueryFactory().SaleOrderProperty.Where(SaleOrderPropertyFields.SaleOrderId == entity.RecordId & SaleOrderPropertyFields.Name == "Layout")).FirstOrDefault()?.ValueInt,
                            ForeignCurrencyId = entity.ForeignCurrencyId,
                            BalanceDue = foreign ? decimal.Round(entity.CachedAmountForeign + entity.CachedTaxAmountForeign, 2) - entity.AppliedAmount.GetValueOrDefault() - entity.AllocatedAmountForeign.GetValueOrDefault() : decimal.Round(entity.CachedAmount + entity.CachedTaxAmount, 2) - entity.AppliedAmount.GetValueOrDefault() - entity.AllocatedAmount.GetValueOrDefault(),
                        })
                        .GroupBy(t => t.Uid)
                        .ToDictionary(vp => vp.Key, vp => vp.FirstOrDefault());
            }
        }

        /// <summary>
        /// TaxInclusiveAmount is the unrounded sum of the cached amount and tax. BalanceDue rounds
        /// that sum to two places and subtracts the result of applied minus allocated. Example:
        /// amount 100, tax 10, applied 30 and allocated 10 give 110 - (30 - 10) = 90. Null amount
        /// columns count as zero.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.BusinessEventDto> GetBusinessEventDtos(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (uIDs.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.BusinessEventDto>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .BusinessEvent
                    .Where(BusinessEventFields.Uid.In(uIDs))
                    .Include(BusinessEventFields.RecordId, BusinessEventFields.Uid, BusinessEventFields.CardId, BusinessEventFields.Description, BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount);

                return adapter
                    .FetchQueryEntity<BusinessEventEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.BusinessEventDto>(
                        entity.Uid.GetValueOrDefault(),
                        new VALNEVIK.AccountRight.API.Adapter.Common.DTOs.BusinessEventDto
                        {
                            RecordId = entity.RecordId,
                            Uid = entity.Uid.GetValueOrDefault(),
                            CardId = entity.CardId,
                            EventId = entity.Description,
                            TaxInclusiveAmount = entity.CachedAmount.GetValueOrDefault() + entity.CachedTaxAmount.GetValueOrDefault(),
                            BalanceDue = decimal.Round(entity.CachedAmount.GetValueOrDefault() + entity.CachedTaxAmount.GetValueOrDefault(), 2) - (entity.AppliedAmount.GetValueOrDefault() - entity.AllocatedAmount.GetValueOrDefault()),
                            ForeignCurrencyId = entity.ForeignCurrencyId
                        }))
                        .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        /// <summary>
        /// Same per-Uid shape as the sale order DTOs, but with no card or layout lookups.
        /// BalanceDue subtracts only the allocated amount: amount 200, tax 20 and allocated 50 give
        /// round(220, 2) - 50 = 170. The foreign flag again selects matching column sets and
        /// formulas.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.PurchaseOrderWithBalanceDto> GetPurchaseOrderDtos(ApiCompanyFile companyFile, Guid[] uIDs, bool foreign = false)
        {
            if (uIDs.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.PurchaseOrderWithBalanceDto>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var q = new QueryFactory()
                    .PurchaseOrder
                    .Where(PurchaseOrderFields.Uid.In(uIDs));

                if (foreign)
                {
                    q = q.Include(PurchaseOrderFields.RecordId, PurchaseOrderFields.Uid, PurchaseOrderFields.CardId, PurchaseOrderFields.CachedAmountForeign, PurchaseOrderFields.CachedTaxAmountForeign, PurchaseOrderFields.AllocatedAmountForeign);
                }
                else
                {
                    q = q.Include(PurchaseOrderFields.RecordId, PurchaseOrderFields.Uid, PurchaseOrderFields.CardId, PurchaseOrderFields.CachedAmount, PurchaseOrderFields.CachedTaxAmount, PurchaseOrderFields.AllocatedAmount);
                }

                return adapter
                    .FetchQueryEntity<PurchaseOrderEntity>(q)
                    .Select(entity => new KeyValuePair<Guid, VALNEVIK.AccountRight.API.Adapter.Common.DTOs.PurchaseOrderWithBalanceDto>(
                        entity.Uid.GetValueOrDefault(),
                        new VALNEVIK.AccountRight.API.Adapter.Common.DTOs.PurchaseOrderWithBalanceDto
                        {
                            RecordId = entity.RecordId,
                            Uid = entity.Uid.GetValueOrDefault(),
                            CardId = entity.CardId,
                            ForeignCurrencyId = entity.ForeignCurrencyId,
                            BalanceDue = foreign ? decimal.Round(entity.CachedAmountForeign + entity.CachedTaxAmountForeign, 2) - entity.AllocatedAmountForeign.GetValueOrDefault() : decimal.Round(entity.CachedAmount + entity.CachedTaxAmount, 2) - entity.AllocatedAmount.GetValueOrDefault(),
                        }))
                        .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        /// <summary>
        /// Fetches the whole card entity for this Uid, with no Include and so every column, or null
        /// when none matches. Each call opens and closes its own adapter.
        /// </summary>
        public CardEntity GetCard(ApiCompanyFile companyFile, Guid cardSurrogateKey)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var clause = new QueryFactory()
                    .Card
                    .Where(CardFields.Uid == cardSurrogateKey);

                return adapter
                    .FetchQueryEntity<CardEntity>(clause)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Same as the Uid overload but matches by record id. GetSaleOrderDtos calls it once per
        /// sale order.
        /// </summary>
        public CardEntity GetCard(ApiCompanyFile companyFile, int cardId)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var clause = new QueryFactory()
                    .Card
                    .Where(CardFields.RecordId == cardId);

                return adapter
                    .FetchQueryEntity<CardEntity>(clause)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Fetches a supplier card and prefetches its buying details with the taxable payments
        /// reporting field. The card is chosen by Uid, or by CardIdentifier when the Uid is
        /// Guid.Empty (see BuildCardFilter), and must have card type 16. A card of any other type
        /// returns null.
        /// </summary>
        public CardEntity GetSupplier(ApiCompanyFile companyFile, Guid cardUid, string cardIdentifier = null)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                const int supplierCardType = 16;
                var cmd = new QueryFactory()
                    .Card
                    .WithPath(
                        CardEntity.PrefetchPathSupplierBuyingDetails
                            .WithInclusions(SupplierBuyingDetailFields.TaxablePaymentsReporting))
                    .Where(BuildCardFilter(cardUid, cardIdentifier))
                    .AndWhere(CardFields.CardType == supplierCardType);

                return adapter
                    .FetchQueryEntity<CardEntity>(cmd)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Fetches a customer card of type 15 using the same Uid-or-identifier rule. It prefetches
        /// both the supplier buying details and the customer selling details with the billing rate.
        /// </summary>
        public CardEntity GetCustomer(ApiCompanyFile companyFile, Guid cardUid, string cardIdentifier = null)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                const int customerCardType = 15;
                var cmd = new QueryFactory()
                    .Card
                    .WithPath(
                        CardEntity.PrefetchPathSupplierBuyingDetails
                            .WithInclusions(SupplierBuyingDetailFields.TaxablePaymentsReporting),
                        CardEntity.PrefetchPathCustomerSellingDetailsUsingCustomer
                            .WithInclusions(CustomerSellingDetailFields.BillingRate))
                    .Where(CardFields.CardType == customerCardType)
                    .AndWhere(BuildCardFilter(cardUid, cardIdentifier));

                return adapter
                    .FetchQueryEntity<CardEntity>(cmd)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Chooses how a card is matched. A non-empty Uid wins. With Guid.Empty the card identifier
        /// is used, and a null identifier becomes an empty string. Example: (Guid.Empty, null)
        /// matches cards whose identifier is empty, while (G, "C001") ignores "C001" and matches on
        /// G.
        /// </summary>
        private static IPredicate BuildCardFilter(Guid uid, string identifier)
        {
            return uid == Guid.Empty
                       ? (CardFields.CardIdentifier == (identifier ?? string.Empty)) as IPredicate
                       : (CardFields.Uid == uid) as IPredicate;
        }

        /// <summary>
        /// Any exception from the lookup, including SingleOrDefault finding more than one card, is
        /// replaced by a ValidationException carrying InvalidCardUid, and the original exception is
        /// not passed on. A card that does not exist returns null instead of throwing.
        /// </summary>
        public CardDetailsDto GetCardDetails(ApiCompanyFile companyFile, Guid uid, string identifier, CardType cardType = default(CardType))
        {
            try
            {
                return GetCardDetails(companyFile, BuildCardFilter(uid, identifier), cardType);
            }
            catch (Exception)
            {
                throw new VALNEVIK.AccountRight.API.Core.Base.ValidationException(new[] { VALNEVIK.AccountRight.API.Adapter.Common.FluentExtensions.AsError(VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes.InvalidCardUid).AsResult() });
            }
        }

        /// <summary>
        /// Loads the card's name fields, its supplier payment banking details and its addresses,
        /// then builds a CardDetailsDto from them. The default CardType adds no type filter.
        /// </summary>
        private CardDetailsDto GetCardDetails(ApiCompanyFile companyFile, IPredicate clause, CardType cardType)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .Card
                    .Include(CardFields.RecordId, CardFields.CompanyName, CardFields.Name, CardFields.Name2, CardFields.IsIndividual)
                    .WithPath(
                        CardEntity.PrefetchPathSupplierPaymentDetails.WithSubPath(
                            SupplierPaymentDetailEntity.PrefetchPathBankingDetail.WithInclusions(
                                BankingDetailFields.Detail1, BankingDetailFields.Detail2, BankingDetailFields.Detail3)))
                    .WithPath(
                        CardEntity.PrefetchPathCardAddresses.WithSubPath(CardAddressEntity.PrefetchPathAddress))
                    .Where(clause);

                // 0 is default. If caller provides custom CardType then also add AND for that too.
                if (cardType != default(CardType))
                {
                    cmd.AndWhere(CardFields.CardType == (int)cardType);
                }

                // SingleOrDefault returns null when nothing matches and throws when several cards
                // match. The public overload converts that throw into a validation error.
                var cardEntity = adapter
                    .FetchQueryEntity<CardEntity>(cmd)
                    .SingleOrDefault();

                if (cardEntity == null)
                {
                    return null;
                }

                var dto = new CardDetailsDto { CardRecordId = cardEntity.RecordId };

                // Particulars, code and reference come from Detail1, Detail2 and Detail3 of the
                // banking detail on the first supplier payment detail. Maybe passes null along
                // when either step is missing, and those DTO fields are then left unset.
                var statementPrefsEntity = cardEntity.SupplierPaymentDetails.Maybe(
                    t => t.FirstOrDefault(), null).Maybe(t => t.BankingDetail, null);

                if (statementPrefsEntity != null)
                {
                    dto.StatementParticulars = statementPrefsEntity.Detail1;
                    dto.StatementCode = statementPrefsEntity.Detail2;
                    dto.StatementReference = statementPrefsEntity.Detail3;
                }

                // Only the address with AddressIndex 1 is formatted. If the card has no such
                // address, FormattedAddress1 stays unset.
                var addressEntity =
                    cardEntity.CardAddresses.FirstOrDefault(t => t.AddressIndex == 1).Maybe(
                        t => t.Address);

                if (addressEntity != null)
                {
                    dto.FormattedAddress1 = addressEntity.ToFormattedAddress();
                }

                // The payee name is set whether or not banking or address data was found.
                dto.CardFormattedName = cardEntity.ToFormattedPayeeName();

                return dto;
            }
        }

        /// <summary>
        /// Loads the card through ICardService and returns its display name, a newline, and an
        /// address. Address key 2 is tried first, then key 1, and the name alone is returned when
        /// neither exists. An unknown card id returns an empty string, not null.
        /// </summary>
        public string GetDefaultShippingAddress(ApiCompanyFile apiCompanyFile, int cardId)
        {
            var cardService = apiCompanyFile.CreateService<ICardService>();
            var card = cardService.GetItemById(cardId);
            if (card != null)
            {
                // Individuals get Name2 and Name joined by a space, or Name alone when Name2 is
                // empty; companies get CompanyName. Example: Name2 "A" and Name "B" give "A B".
                var name = card.IsIndividual ? string.IsNullOrEmpty(card.Name2) ? card.Name : card.Name2 + " " + card.Name : card.CompanyName;
                if (card.Addresses.TryGetValue(2, out var shippingAddress))
                {
                    return name + Environment.NewLine + shippingAddress;
                }

                if (card.Addresses.TryGetValue(1, out var billingAddress))
                {
                    return name + Environment.NewLine + billingAddress;
                }

                return name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the value of the only entry in the map from GetBusinessEventCards, or null when
        /// the map is empty. SingleOrDefault throws if the map has more than one entry.
        /// </summary>
        public CardLinkDto GetBusinessEventCard(ApiCompanyFile apiCompanyFile, Guid businessEventUid)
        {
            var mapping = GetBusinessEventCards(apiCompanyFile, new[] { businessEventUid });
            return !mapping.IsEmpty() ? mapping.SingleOrDefault().Value : null;
        }

        /// <summary>
        /// Reverse lookup from record id to activity Uid. Single throws when the id does not exist.
        /// </summary>
        public Guid GetActivityUid(ApiCompanyFile companyFile, int id)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .Activity
                    .Where(ActivityFields.RecordId == id)
                    .Include(ActivityFields.Uid);

                return adapter
                        .FetchQueryEntity<ActivityEntity>(cmd)
                        .Select(entity => entity.Uid.GetValueOrDefault())
                        .Single();
            }
        }

        /// <summary>
        /// FirstOrDefault runs over record ids, which are ints, so an unknown Uid gives 0 rather
        /// than null.
        /// </summary>
        public int? GetActivityId(ApiCompanyFile companyFile, Guid activityGuid)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .Activity
                    .Where(ActivityFields.Uid == activityGuid)
                    .Include(ActivityFields.RecordId);

                return adapter
                    .FetchQueryEntity<ActivityEntity>(cmd)
                    .Select(entity => entity.RecordId)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Maps card Uids to plain lookups. When cardType is not the default, only cards of that
        /// type are kept, so a Uid belonging to another type is missing from the map.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetContactKeysMap(ApiCompanyFile cf, Guid[] guids, CardType cardType = default(CardType))
        {
            if (guids.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup>();
            }

            using (var adapter = new ApiAdapter(cf))
            {
                var cmd = new QueryFactory()
                    .Card
                    .Where(CardFields.Uid.In(guids))
                    .Include(CardFields.RecordId, CardFields.Uid);

                // 0 is default. If caller provides custom CardType then also add AND for that too.
                if (cardType != default(CardType))
                {
                    cmd.AndWhere(CardFields.CardType == (int)cardType);
                }

                return adapter
                .FetchQueryEntity<CardEntity>(cmd)
                .ToDictionary(
                    k => k.Uid.GetValueOrDefault(),
                    v => (VALNEVIK.AccountRight.API.Adapter.Common.ILookup)new Lookup { Id = v.RecordId, UID = v.Uid.GetValueOrDefault() });
            }
        }

        /// <summary>
        /// Keys the map by card identifier rather than by Uid, and the identifiers must match
        /// exactly. If two returned cards share an identifier, ToDictionary throws.
        /// </summary>
        public IDictionary<string, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetContactKeysMap(ApiCompanyFile cf, string[] displayIds, CardType cardType = default(CardType))
        {
            if (displayIds.IsEmpty())
            {
                return new Dictionary<string, VALNEVIK.AccountRight.API.Adapter.Common.ILookup>();
            }

            using (var adapter = new ApiAdapter(cf))
            {
                var cmd = new QueryFactory()
                    .Card
                    .Where(CardFields.CardIdentifier.In(displayIds.ToArray()))
                    .Include(CardFields.RecordId, CardFields.CardIdentifier);

                // 0 is default. If caller provides custom CardType then also add AND for that too.
                if (cardType != default(CardType))
                {
                    cmd.AndWhere(CardFields.CardType == (int)cardType);
                }

                return adapter
                    .FetchQueryEntity<CardEntity>(cmd)
                    .ToDictionary(
                        k => k.CardIdentifier,
                        v => (VALNEVIK.AccountRight.API.Adapter.Common.ILookup)new Lookup { Id = v.RecordId, UID = v.Uid.GetValueOrDefault() });
            }
        }

        /// <summary>
        /// Maps activity Uids to ActivityLookup objects carrying the income account, chargeable
        /// flag, rate, rate-to-use and visibility. A Uid with no matching activity is left out.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup> GetActivitiesKeysMap(ApiCompanyFile cf, Guid[] guids)
        {
            if (guids.IsEmpty())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup>();
            }

            using (var adapter = new ApiAdapter(cf))
            {
                var cmd = new QueryFactory()
                    .Activity
                    .Where(ActivityFields.Uid.In(guids))
                    .Include(ActivityFields.RecordId, ActivityFields.IncomeAccountId, ActivityFields.Chargeable, ActivityFields.Rate, ActivityFields.RateToUse, ActivityFields.Uid, ActivityFields.IsVisible);

                return adapter
                .FetchQueryEntity<ActivityEntity>(cmd)
                .ToDictionary(
                    k => k.Uid.GetValueOrDefault(),
                    v => (VALNEVIK.AccountRight.API.Adapter.Common.ILookup)new ActivityLookup { Id = v.RecordId, UID = v.Uid.GetValueOrDefault(), IncomeAccountId = v.IncomeAccountId, Chargeable = v.Chargeable, Rate = v.Rate, RateToUse = v.RateToUse, IsVisible = v.IsVisible });
            }
        }

        /// <summary>
        /// Resolves a card's record id by Uid, or by identifier when the Uid is empty, and can be
        /// limited to one card type. It returns null when nothing matches. SingleOrDefault throws
        /// InvalidOperationException when several cards match, for example two cards sharing an
        /// identifier when no type filter is given.
        /// </summary>
        public int? GetCardId(ApiCompanyFile accountRightCompanyFile, Guid cardUid, string cardIdentifier, CardType cardType = default(CardType))
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Card
                    .Where(BuildCardFilter(cardUid, cardIdentifier))
                    .Include(CardFields.RecordId);

                // 0 is default. If caller provides custom CardType then also add AND for that too.
                if (cardType != default(CardType))
                {
                    cmd.AndWhere(CardFields.CardType == (int)cardType);
                }

                var entity = adapter.FetchQueryEntity<CardEntity>(cmd).SingleOrDefault();

                return entity?.RecordId;
            }
        }

        /// <summary>
        /// This overload has no WHERE clause. It fetches the record id and Uid of every card and
        /// matches the Uid in memory. SingleOrDefault returns null when no card has that Uid.
        /// </summary>
        public int? GetCardId(ApiCompanyFile accountRightCompanyFile, Guid cardUid)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Card
                    .Include(CardFields.RecordId)
                    .Include(CardFields.Uid);

                var entity = adapter.FetchQueryEntity<CardEntity>(cmd).SingleOrDefault(c => c.Uid == cardUid);

                return entity?.RecordId;
            }
        }

        /// <summary>
        /// Returns the job's record id, or null when no job has this Uid.
        /// </summary>
        public int? GetJobId(ApiCompanyFile accountRightCompanyFile, Guid jobSurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Job
                    .Where(JobFields.Uid == jobSurrogateKey)
                    .Include(JobFields.RecordId, JobFields.Uid);

                return adapter.FetchQueryEntity<JobEntity>(cmd).FirstOrDefault()?.RecordId;
            }
        }

        /// <summary>
        /// Returns the location's record id, or null when no location has this Uid.
        /// </summary>
        public int? GetLocationId(ApiCompanyFile accountRightCompanyFile, Guid locationSurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Location
                    .Where(LocationFields.Uid == locationSurrogateKey)
                    .Include(LocationFields.RecordId, LocationFields.Uid);

                return adapter
                    .FetchQueryEntity<LocationEntity>(cmd)
                    .FirstOrDefault()?.RecordId;
            }
        }

        /// <summary>
        /// Delegates to GetCurrencyByUid, so an unknown Uid yields null.
        /// </summary>
        public int? GetCurrencyId(ApiCompanyFile accountRightCompanyFile, Guid currencySurrogateKey)
        {
            return GetCurrencyByUid(accountRightCompanyFile, currencySurrogateKey)?.RecordId;
        }

        /// <summary>
        /// Unlike GetCurrencyId, the result of GetCurrencyByUid is read without a null check, so
        /// the currency must exist.
        /// </summary>
        public string GetCurrencyCode(ApiCompanyFile accountRightCompanyFile, Guid currencySurrogateKey)
        {
            return GetCurrencyByUid(accountRightCompanyFile, currencySurrogateKey).Code;
        }

        /// <summary>
        /// Returns the category's record id, or null when no category has this Uid.
        /// </summary>
        public int? GetCategoryId(ApiCompanyFile accountRightCompanyFile, Guid categorySurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Category
                    .Where(CategoryFields.Uid == categorySurrogateKey)
                    .Include(CategoryFields.RecordId, CategoryFields.Uid);

                return adapter
                    .FetchQueryEntity<CategoryEntity>(cmd)
                    .FirstOrDefault()?.RecordId;
            }
        }

        /// <summary>
        /// True when at least one tax table row exists. Only record ids are fetched to decide this.
        /// </summary>
        public bool TaxTablesLoaded(ApiCompanyFile accountRightCompanyFile)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var cmd = new QueryFactory()
                    .TaxTable
                    .Include(TaxTableFields.RecordId);

                return adapter.FetchQueryEntity<TaxTableEntity>(cmd).Any();
            }
        }

        /// <summary>
        /// Returns the classification's record id, or null when no row has this Uid, because Maybe
        /// is given null as the fallback.
        /// </summary>
        public int? GetEmploymentClassificationIdByUid(ApiCompanyFile cf, Guid guid)
        {
            using (var adapter = new ApiAdapter(cf))
            {
                var cmd = new QueryFactory()
                    .EmploymentClassification
                    .Where(EmploymentClassificationFields.Uid == guid)
                    .Include(CategoryFields.RecordId);

                var entity = adapter.FetchQueryEntity<EmploymentClassificationEntity>(cmd).FirstOrDefault();

                return entity.Maybe(t => (int?)t.RecordId, null);
            }
        }

        /// <summary>
        /// Same shape for tax tables: the record id, or null when the Uid is unknown.
        /// </summary>
        public int? GetTaxTableIdByUid(ApiCompanyFile cf, Guid guid)
        {
            using (var adapter = new ApiAdapter(cf))
            {
                var cmd = new QueryFactory()
                    .TaxTable
                    .Where(TaxTableFields.Uid == guid)
                    .Include(TaxTableFields.RecordId);

                var entity = adapter.FetchQueryEntity<TaxTableEntity>(cmd).FirstOrDefault();

                return entity.Maybe(t => (int?)t.RecordId, null);
            }
        }

        /// <summary>
        /// Same shape for superannuation funds: the record id, or null when the Uid is unknown.
        /// </summary>
        public int? GetSuperFundId(ApiCompanyFile cf, Guid guid)
        {
            using (var adapter = new ApiAdapter(cf))
            {
                var cmd = new QueryFactory()
                    .SuperannuationFund
                    .Where(SuperannuationFundFields.Uid == guid)
                    .Include(SuperannuationFundFields.RecordId);

                var entity = adapter.FetchQueryEntity<SuperannuationFundEntity>(cmd).FirstOrDefault();

                return entity.Maybe(t => (int?)t.RecordId, null);
            }
        }

        /// <summary>
        /// Cached default location id. It is created on the first call to GetDefaultLocationId and
        /// kept for the lifetime of this helper instance.
        /// </summary>
        private Lazy<int> _getDefaultLocationId;

        /// <summary>
        /// Returns null for non-inventoried items without using the service. For inventoried items,
        /// the default location id is fetched once through ILocationService. The Lazy captures the
        /// company file from the call that created it, and later calls reuse that value whatever
        /// company file they pass.
        /// </summary>
        public int? GetDefaultLocationId(ApiCompanyFile companyFile, bool isInventoried)
        {
            if (_getDefaultLocationId == null)
            {
                _getDefaultLocationId = new Lazy<int>(() => companyFile.CreateService<ILocationService>().GetDefaultLocationId());
            }
            return isInventoried ? (int?)_getDefaultLocationId.Value : null;
        }

        /// <summary>
        /// Maps role Uids to RoleLookup objects. SystemRoleId is null when the SystemRoleEnum
        /// column is null, and otherwise holds that value cast to SystemRoleId.
        /// </summary>
        public IDictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IRoleLookup> GetRoleIds(ApiCompanyFile companyFile, Guid[] uIDs)
        {
            if (!uIDs.Any())
            {
                return new Dictionary<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IRoleLookup>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .Role
                    .Where(RoleFields.Uid.In(uIDs))
                    .Include(RoleFields.RecordId, RoleFields.Uid, RoleFields.SystemRoleEnum, RoleFields.IsSystem);

                return adapter
                    .FetchQueryEntity<RoleEntity>(cmd)
                    .Select(entity => new KeyValuePair<Guid, VALNEVIK.AccountRight.API.Adapter.Common.IRoleLookup>(
                        entity.Uid.GetValueOrDefault(),
                        new RoleLookup
                        {
                            Id = entity.RecordId,
                            UID = entity.Uid.GetValueOrDefault(),
                            SystemRoleId = entity.SystemRoleEnum != null ? (SystemRoleId?)entity.SystemRoleEnum : null,
                            IsSystem = entity.IsSystem
                        }))
                        .ToDictionary(vp => vp.Key, vp => vp.Value);
            }
        }

        /// <summary>
        /// Returns a CurrencyDto for the first currency with this Uid, or null through Maybe when
        /// there is none. ManualExchangeRate is exposed as GlobalExchangeRate. Reading c.Uid.Value
        /// works because the row was matched on an equal, and so non-null, Uid.
        /// </summary>
        public CurrencyDto GetCurrencyByUid(ApiCompanyFile companyFile, Guid currencyUid)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .Currency
                    .Where(CurrencyFields.Uid == currencyUid)
                    .Include(CurrencyFields.Uid, CurrencyFields.RecordId, CurrencyFields.Code, CurrencyFields.ManualExchangeRate);

                return adapter
                    .FetchQueryEntity<CurrencyEntity>(cmd)
                    .FirstOrDefault()
                    .Maybe(c => new CurrencyDto
                    {
                        Uid = c.Uid.Value,
                        RecordId = c.RecordId,
                        Code = c.Code,
                        GlobalExchangeRate = c.ManualExchangeRate
                    }, null);
            }
        }

        /// <summary>
        /// Same projection, but matched by exact currency code. If several currencies share a code,
        /// the first one fetched is used.
        /// </summary>
        public CurrencyDto GetCurrencyByCode(ApiCompanyFile companyFile, string currencyCode)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                    .Currency
                    .Where(CurrencyFields.Code == currencyCode)
                    .Include(CurrencyFields.Uid, CurrencyFields.RecordId, CurrencyFields.Code, CurrencyFields.ManualExchangeRate);

                return adapter
                    .FetchQueryEntity<CurrencyEntity>(cmd)
                    .FirstOrDefault()
                    .Maybe(c => new CurrencyDto
                    {
                        Uid = c.Uid.Value,
                        RecordId = c.RecordId,
                        Code = c.Code,
                        GlobalExchangeRate = c.ManualExchangeRate
                    }, null);
            }
        }

        /// <summary>
        /// Maps location Uids to LocationLookup objects holding the record id, visibility and
        /// whether the location can sell. A Uid with no matching location is left out.
        /// </summary>
        public IDictionary<Guid, ILocationLookup> GetLocationKeysMap(ApiCompanyFile apiCompanyFile, Guid[] guids)
        {
            if (guids.IsEmpty())
            {
                return new Dictionary<Guid, ILocationLookup>();
            }

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Location
                    .Where(LocationFields.Uid.In(guids))
                    .Include(LocationFields.RecordId, LocationFields.Uid, LocationFields.IsVisible, LocationFields.CanSell);

                return adapter
                    .FetchQueryEntity<LocationEntity>(cmd)
                    .ToDictionary(
                        k => k.Uid.GetValueOrDefault(),
                        v => (ILocationLookup)new LocationLookup
                        {
                            Id = v.RecordId,
                            UID = v.Uid.GetValueOrDefault(),
                            IsVisible = v.IsVisible,
                            CanSell = v.CanSell
                        });
            }
        }

        /// <summary>
        /// Counts location rows with CountRow as a scalar query. Zero or one location gives false,
        /// and two or more give true.
        /// </summary>
        public bool HasMultipleLocations(ApiCompanyFile apiCompanyFile)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var cmd = new QueryFactory()
                    .Location
                    .Select(Functions.CountRow());
                int locationCount = adapter.FetchScalar<int>(cmd);
                return locationCount > 1;
            }
        }

        /// <summary>
        /// Reads one matching row with FetchFirst and maps it to its record id. Maybe returns null
        /// when no entity comes back.
        /// </summary>
        public int? GetBusinessEventId(ApiCompanyFile companyFile, Guid uId)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                              .BusinessEvent
                              .Where(BusinessEventFields.Uid == uId)
                              .Include(BusinessEventFields.RecordId, BusinessEventFields.Uid);

                var simpleEntity = adapter.FetchFirst(cmd);

                return simpleEntity.Maybe(t => (int?)t.RecordId, null);
            }
        }

        /// <summary>
        /// Matches payment terms by exact CustomerTerms text and returns the record id or null.
        /// Unlike the description lookups, blank input is not rejected first; it is queried as
        /// given.
        /// </summary>
        public int? GetPaymentTerms(ApiCompanyFile companyFile, string paymentTerms)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var cmd = new QueryFactory()
                              .PaymentTerms
                              .Where(PaymentTermsFields.CustomerTerms == paymentTerms)
                              .Include(PaymentTermsFields.RecordId);

                var PaymentTermsEntity = adapter.FetchFirst(cmd);

                return PaymentTermsEntity.Maybe(t => (int?)t.RecordId, null);
            }
        }
    }
}
