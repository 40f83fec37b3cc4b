/*
 * Reads credit refunds for the API: a static table maps OData property paths to database fields so
 * that filter predicates can be built, and GetEntities runs the fetch and turns each row into a
 * CreditRefund contract. Account and currency links are loaded into dictionaries on the same
 * adapter and then looked up by id during the projection. GetCustomerFormInfo turns a refund UID
 * into a record id through a single-entity query and pairs it with a printed-form template name.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;

    using AccountFields = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.AccountFields;
    using DocumentAction = VALNEVIK.AccountRight.API.Version2.Contracts.DocumentAction;

    internal partial class CreditRefundRepositoryQueryHelperEx : QueryHelperEx<CreditRefund>, ICustomerFormQueryHelper<CreditRefund>
    {
        #region Constants and Fields

        private const BusinessEventOfType BusinessEventType = BusinessEventOfType.CreditRefund;

        private const string AliasCustomer = "alias_customer";

        private const string AliasInvoice = "alias_invoice";

        private Dictionary<int, AccountLink> AccountLinks { get; set; }

        private Dictionary<int, CurrencyLink> CurrencyLinks { get; set; }

        #endregion

        #region Constructors and Destructors

        public CreditRefundRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        static CreditRefundRepositoryQueryHelperEx()
        {
            // The static constructor fills the shared PropertyMapCache once per type, so every
            // instance sees the same path-to-field map. Number is filtered on Description, Date on
            // DateOccurred and Amount on CachedAmount.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.UID)] =
                new PropertyMapEntry(BusinessEventFields.Uid, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Number)] =
                new PropertyMapEntry(BusinessEventFields.Description, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Date)] =
                new PropertyMapEntry(BusinessEventFields.DateOccurred, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Amount)] =
                new PropertyMapEntry(BusinessEventFields.CachedAmount, false, false);
            // A filter on Account.UID needs the Account table, so this entry carries a join
            // callback that left-joins Account on the event's AccountId.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Account.UID)] = 
                new PropertyMapEntry(
                    AccountFields.Uid,
                    (QueryFactory factory, IJoinOperand query) => query
                        .LeftJoin(factory.Account)
                        .On(BusinessEventFields.AccountId == AccountFields.RecordId));
            // The customer and invoice fields are tagged with aliases, which must match the
            // aliases that the fetch query gives those joined entities.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Customer.UID)] =
                new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCustomer), false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Customer.DisplayID)] =
                new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCustomer), false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Invoice.UID)] =
                new PropertyMapEntry(BusinessEventFields.Uid.SetObjectAlias(AliasInvoice), false, false);
        }

        #endregion

        #region Methods

        protected override IEnumerable<CreditRefund> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            IEnumerable<CreditRefundDto> creditRefundDtos;
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                // ToList runs the query while the adapter is still open, and both link maps are
                // loaded on the same adapter before it is disposed.
                creditRefundDtos = apiAdapter.FetchQuery(CreditRefundsQuery(filterPredicate))
                    .ToList();
                AccountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
                CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(apiAdapter);
            }
            
            // Select is lazy, so the dictionary lookups below run only when the caller enumerates
            // the result. By then the adapter is closed, but the lookups read only the loaded
            // AccountLinks and CurrencyLinks.
            return creditRefundDtos.Select(x => new CreditRefund
            {
                UID = x.UID,
                RowVersion = x.ChangeCtr.ToLong(),
                Account = AccountLinks[x.AccountID],
                Invoice = ((object)x.InvoiceUID).Maybe(_ => new InvoiceLink
                {
                    UID = x.InvoiceUID ?? new Guid(),
                    Number = x.InvoiceNumber
                }, default(InvoiceLink)),
                Customer = Extensions.ConvertToCardLink<CustomerLink>(x.ContactLinkDto),
                Number = x.Description,
                Payee = x.Address,
                Date = x.Date,
                Amount = x.Amount,
                Memo = x.Memo,
                ChequePrinted = x.ChequePrinted,
                DeliveryStatus = (DocumentAction)x.DeliveryIntention,
                ForeignCurrency = CurrencyLinks[x.CurrencyId ?? 0]
            });
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BusinessEventFields.Uid == id;
        }

        /// <summary>
        /// Runs the same query with a UID predicate and returns the RecordID of the first match. If
        /// no refund has that UID, it returns null.
        /// </summary>
        protected int? GetEntityRecordId(ApiCompanyFile apiCompanyFile, Guid id)
        {
            CreditRefundDto creditRefundDto;
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                creditRefundDto = apiAdapter.FetchQuery(
                    CreditRefundsQuery(GetSingleEntityPredicate(id))).FirstOrDefault();
            }

            return creditRefundDto != null ? creditRefundDto.RecordID : (int?)null;   
        }

        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            // The cast throws InvalidCastException when the context is an IApiCompanyFile that is
            // not an ApiCompanyFile.
            var entityId = this.GetEntityRecordId((ApiCompanyFile)context, id);
            
            // Returns null when no refund matches the UID.
            return entityId.HasValue
                ? new CustomerFormInfo
                      {
                          RecordId = entityId.Value,
                          PrintedForm = templateName
                      }
                : null;
        }

        #endregion
    }
}
