/*
 * Turns OData queries into LLBLGen queries for spend-money transactions and builds the API models
 * from the results. The static constructor fills PropertyMapCache so that filter and orderby paths
 * such as Account.UID or Contact.DisplayID resolve to a field, plus an inner join on an aliased
 * table when one is needed. GetEntities runs the header query and the line query with the same
 * filter predicate inside one adapter scope, along with the account links and the electronic
 * payments linked account. It then assembles models from those in-memory results.
 * GetCustomerFormInfo resolves a UID to a record id through GetEntityRecordId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class SpendMoneyTxnRepositoryQueryHelper : QueryHelperEx<SpendMoneyTxn>, ICustomerFormQueryHelper<SpendMoneyTxn>
    {
        private const int CashPaymentEventType = 4;

        /// <summary>
        /// Each alias names the joined table instance that the matching SetObjectAlias field refers
        /// to, so the mapped field and its join must use the same alias string.
        /// </summary>
        private const string AliasCard = "alias_card";
        private const string AliasCategory = "alias_category";
        private const string AliasCurrency = "alias_currency";
        private const string AliasIsTaxInclusive = "alias_istaxinclusive";
        private const string AliasAccount = "alias_account";
        private const string AliasJob = "alias_job";
        private const string AliasTaxTransaction = "alias_taxtransaction";
        private const string AliasTaxCode = "alias_taxcode";
        private const string AliasTaxTransactionComponent = "alias_taxcomponent";
        private const string AliasBusinessEventLine = "alias_eventline";

        public SpendMoneyTxnRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        //Property mappings for support of query: this allows addition of reverse properties on filter/orderby clauses
        static SpendMoneyTxnRepositoryQueryHelper()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID )] = new PropertyMapEntry(BusinessEventFields.Uid); //mapping to own field
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Account.UID )] = new PropertyMapEntry(AccountFields.Uid.SetObjectAlias(AliasAccount), factory => query => query.InnerJoin(factory.Account.As(AliasAccount)).On(BusinessEventFields.AccountId == AccountFields.RecordId.SetObjectAlias(AliasAccount)));
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Contact.UID )] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCard), factory => query => query.InnerJoin(factory.Card.As(AliasCard)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCard)));
            
            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.Contact.DisplayID )] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCard), factory => query => query.InnerJoin(factory.Card.As(AliasCard)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCard)));

            // Because these joins are inner, filtering or sorting on Category.UID or
            // ForeignCurrency.UID drops any transaction whose foreign key has no matching row.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Category.UID )] = new PropertyMapEntry(CategoryFields.Uid.SetObjectAlias(AliasCategory), factory => query => query.InnerJoin(factory.Category.As(AliasCategory)).On(BusinessEventFields.CategoryId == CategoryFields.RecordId.SetObjectAlias(AliasCategory)));
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.ForeignCurrency.UID )] = new PropertyMapEntry(CurrencyFields.Uid.SetObjectAlias(AliasCurrency), factory => query => query.InnerJoin(factory.Currency.As(AliasCurrency)).On(BusinessEventFields.ForeignCurrencyId == CurrencyFields.RecordId.SetObjectAlias(AliasCurrency)));

            // A filter on PaymentNumber compares against the Description column, with no join.
            PropertyMapCache[GetFullODataPropertyPathName<string>(spmt => spmt.PaymentNumber)] = new PropertyMapEntry(BusinessEventFields.Description);
            PropertyMapCache[GetFullODataPropertyPathName<DateTime>(spmt => spmt.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred);
        }

        /// <summary>
        /// Runs the full header query restricted to one UID and returns its RecordID, or null when
        /// no transaction has that UID.
        /// </summary>
        protected Int32? GetEntityRecordId(ApiCompanyFile apiCompanyFile, Guid id)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var dto = adapter.FetchQuery<SpendMoneyTxnDto>(SpendMoneyTxnQuery(GetSingleEntityPredicate(id))).FirstOrDefault();
                return dto != null ? (Int32?)dto.RecordID : null;
            }
        }

        protected override IEnumerable<SpendMoneyTxn> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            IDictionary<Int32, SpendMoneyTxnDto> entities;
            IDictionary<Int32, List<SpendMoneyTxnLineDto>> linesDto;
            IDictionary<Int32, AccountLink> accountLinks;
            AccountLink linkedAccount;

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // ToDictionary throws on a repeated RecordID, so the header query must yield
                // exactly one row per transaction.
                entities =
                    adapter.FetchQuery<SpendMoneyTxnDto>(SpendMoneyTxnQuery(filterPredicate))
                        .ToDictionary(i => i.RecordID);
                // Lines are grouped under their parent's RecordID, the same key used for entities,
                // so each header can find its lines by key.
                linesDto =
                    adapter.FetchQuery<SpendMoneyTxnLineDto>(SpendMoneyTxnLinesQuery(filterPredicate))
                        .GroupBy(l => l.SpendMoneyTxnRecordID)
                        .ToDictionary(g => g.Key, g => g.ToList());

                accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                // Maybe yields null when no electronic payments linked account exists, which later
                // makes every PayFrom fall back to DefaultAccount.
                linkedAccount = GetElectronicPaymentsLinkedAccount(apiCompanyFile).Maybe(t => t.Account, (AccountLink)null);
            }

            // A header with no lines gets an empty list instead of a KeyNotFoundException.
            Func<int, List<SpendMoneyTxnLineDto>> fetchLines = i => linesDto.ContainsKey(i) ? linesDto[i] : new List<SpendMoneyTxnLineDto>();

            // The returned sequence is deferred and is rebuilt on each enumeration. It reads only
            // the dictionaries filled above, so it never touches the adapter disposed at the end
            // of the using block.
            return entities.Select(cs => new Tuple<SpendMoneyTxnDto, List<SpendMoneyTxnLineDto>>(cs.Value, fetchLines(cs.Key))).Select(i =>
            {
                var dto = i.Item1;
                var lineDtos = i.Item2;
                var entityModel = new SpendMoneyTxn { ComplianceRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile) };
                entityModel.UID = dto.UID;
                entityModel.RowVersion = dto.ChangeCtr.ToLong();
                // The indexer throws if the header's AccountId is missing from the account links.
                entityModel.Account = accountLinks[dto.AccountId];
                entityModel.Contact = dto.ContactLinkDto.UID != null ? dto.ContactLinkDto.ConvertToContactLink() : null;

                entityModel.PayeeAddress = dto.Address;
                entityModel.StatementParticulars = dto.StatementParticulars;
                entityModel.StatementCode = dto.StatementCode;
                entityModel.StatementReference = dto.StatementReference;
                entityModel.PaymentNumber = dto.ChequeNumber;
                entityModel.Date = dto.Date;
                // A null flag is treated as tax exclusive. It must be set before the lines are
                // built, because the line Amount reads it.
                entityModel.IsTaxInclusive = dto.IsTaxInclusive ?? false;
                entityModel.TotalTax = dto.CachedTaxAmount;
                // The cached amount is stored without tax, so the paid total adds it back. For
                // example, 100 + 10 tax gives an AmountPaid of 110.
                entityModel.AmountPaid = dto.CachedAmount + dto.CachedTaxAmount;
                entityModel.Memo = dto.Memo;
                entityModel.ChequePrinted = dto.ChequePrinted;
                entityModel.DeliveryStatus = (DocumentAction)dto.DeliveryStatus;
                entityModel.Category = CreateCategoryLink(dto.Category);
                entityModel.ForeignCurrency = CreateCurrencyLink(dto.Currency);
                // When a linked account exists and its UID equals the header account's UID, the
                // result is ElectronicPayments. Every other case, including no linked account,
                // gives DefaultAccount.
                entityModel.PayFrom = linkedAccount.Maybe(l => l.UID == entityModel.Account.UID ? PayFrom.ElectronicPayments : PayFrom.DefaultAccount, PayFrom.DefaultAccount);
                entityModel.Lines = lineDtos.Select(lineDto =>
                {
                    // For a tax-inclusive transaction the line Amount adds the tax back: an Amount
                    // of 50 with 5 tax gives 55. When exclusive, the line Amount stays 50.
                    var lineModel = new SpendMoneyTxnLine
                    {
                        RowID = lineDto.LineRecordId,
                        RowVersion = lineDto.ChangeCtr.ToLong(),
                        Account = accountLinks[lineDto.AccountId],
                        Amount = entityModel.IsTaxInclusive ? lineDto.Amount + lineDto.TaxAmount : lineDto.Amount,
                        Job = CreateJobLink(lineDto),
                        Memo = lineDto.Memo,
                        TaxCode = CreateTaxCodeLink(lineDto),
                        UnitCount = lineDto.UnitCount
                    };

                    return lineModel;
                }).ToList();

                return entityModel;
            });
        }

        /// <summary>
        /// Returns null when the query produced no category or the category has no UID. Otherwise
        /// it copies the display ID, name and UID.
        /// </summary>
        private static CategoryLink CreateCategoryLink(CategoryLinkQueryDto linkDto)
        {
            if (linkDto == null || linkDto.Uid == null) return null;
            return new CategoryLink { DisplayID = linkDto.DisplayID, UID = linkDto.Uid.Value, Name = linkDto.Name };
        }

        /// <summary>
        /// Returns null when the query produced no currency or the currency has no UID, in the same
        /// way as the category link.
        /// </summary>
        private static CurrencyLink CreateCurrencyLink(CurrencyLinkQueryDto linkDto)
        {
            if (linkDto == null || linkDto.Uid == null) return null;
            return new CurrencyLink { UID = linkDto.Uid.Value, Name = linkDto.Name, Code = linkDto.Code };
        }

        /// <summary>
        /// Unlike the job and category links, this always returns a link, even when the tax code
        /// values are empty.
        /// </summary>
        private static TaxCodeLink CreateTaxCodeLink(SpendMoneyTxnLineDto lineDto)
        {
            return new TaxCodeLink { Code = lineDto.TaxCodeCode, UID = lineDto.TaxCodeUid };
        }

        /// <summary>
        /// A line without a job UID has no job link.
        /// </summary>
        private static JobLink CreateJobLink(SpendMoneyTxnLineDto lineDto)
        {
            if (lineDto.JobUid == null) return null;
            return new JobLink { Name = lineDto.JobName, Number = lineDto.JobNumber, UID = lineDto.JobUid.Value };
        }

        /// <summary>
        /// Uses a separate query helper that shares this instance's request log writer to find the
        /// account set up for electronic payments.
        /// </summary>
        private LinkedAccount GetElectronicPaymentsLinkedAccount(ApiCompanyFile accountRightCompanyFile)
        {
            var queryHelper = new LinkedAccountsRepositoryQueryHelperEx(RequestLogWriter);
            return queryHelper.GetByDescription(accountRightCompanyFile, DefaultAccountSettingType.ElectronicPayments);
        }

        /// <summary>
        /// Matches on the transaction's UID column. GetEntityRecordId uses this predicate to find a
        /// single record.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BusinessEventFields.Uid == id;
        }

        #region Implemenation of ICustomerFormQueryHelper
        /// <summary>
        /// The cast throws if the context is not an ApiCompanyFile. The method returns null when no
        /// transaction has the given UID, and templateName is passed through unchanged as
        /// PrintedForm.
        /// </summary>
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            var apiCompanyFile = (ApiCompanyFile)context;
            var recordId = GetEntityRecordId(apiCompanyFile, id);
            return recordId == null ? null :
                new CustomerFormInfo
                {
                    RecordId = recordId.Value,
                    PrintedForm = templateName
                };
        }
        #endregion
    }
}
