/*
 * Builds the version 2 queries for credit refunds, the business events of the helper's
 * BusinessEventType. One looks up a key by UID. The other lists each refund's own fields together
 * with its customer card and the sale named on its first line. Both queries apply
 * CreditRefundEvent, so a UID that belongs to another kind of event finds nothing. The listing is
 * sorted by record id, and the caller's predicate is added with AndWhere.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class CreditRefundRepositoryQueryHelperEx
    {
        /// <summary>
        /// A single predicate shared by the key lookup and the listing, so both test the event type
        /// the same way.
        /// </summary>
        private static readonly IPredicate CreditRefundEvent = BusinessEventFields.Type == (int)BusinessEventType;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException when surrogateKey is not a GUID.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & CreditRefundEvent);
        }

        /// <summary>
        /// The credit refunds (pay refunds) the filter selects, with their customer and the sale in credit that the first
        /// line refunds.
        /// </summary>
        private static DynamicQuery<CreditRefundDto> CreditRefundsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // All three joins are left joins, so a refund with no customer, no line numbered 1, or
            // a first line that names no sale is still listed, with nulls for whatever is missing.
            // The invoice fields come only from the line numbered 1, and InvoiceNumber is read
            // from the aliased sale's Description.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card.As(AliasCustomer)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer))
                    .LeftJoin(factory.BusinessEventLine).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId & BusinessEventLineFields.LineNumber == 1)
                    .LeftJoin(factory.BusinessEvent.As(AliasInvoice)).On(BusinessEventLineFields.SaleEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasInvoice)))
                .Select(() => new CreditRefundDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    Address = BusinessEventFields.Address.ToValue<string>(),
                    Description = BusinessEventFields.Description.ToValue<string>(),
                    Date = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    Amount = BusinessEventFields.CachedAmount.ToValue<decimal>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    ChequePrinted = BusinessEventFields.ChequeAlreadyPrinted.ToValue<bool>(),
                    DeliveryIntention = BusinessEventFields.DocumentActionIntended.ToValue<int>(),
                    AccountID = BusinessEventFields.AccountId.ToValue<int>(),
                    InvoiceUID = BusinessEventFields.Uid.SetObjectAlias(AliasInvoice).ToValue<Guid?>(),
                    InvoiceNumber = BusinessEventFields.Description.SetObjectAlias(AliasInvoice).ToValue<string>(),
                    ContactLinkDto = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasCustomer).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasCustomer).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasCustomer).ToValue<string>()
                    },
                    CurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>()
                })
                .Where(CreditRefundEvent)
                .OrderBy(BusinessEventFields.RecordId.Ascending());
            // The caller's predicate is added with AndWhere next to the type test, so it can only
            // narrow the refunds.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
