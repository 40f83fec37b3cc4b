/*
 * Defines the QuerySpec queries that read receive money transactions, the business events of
 * ReceiveMoneyEventType. A key query finds one by UID. A header query joins in the payer card,
 * payment method, category and currency. A line query joins in job and tax. Headers and lines come
 * back as separate DTO sequences, and each line carries its header's record id in ReceiveRecordID
 * for pairing. Every query is returned unexecuted for the caller to run.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;

    public partial class ReceiveMoneyTxnRepositoryQueryHelper
    {
        /// <summary>
        /// Guid.Parse throws FormatException when the key is not a GUID; the type condition stops
        /// the UID of some other kind of business event from matching.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(
                BusinessEventFields.Uid == Guid.Parse(surrogateKey) & BusinessEventFields.Type == ReceiveMoneyEventType);
        }

        /// <summary>
        /// The receive money transactions (cash receipts) that pass the predicate, with their payer, payment method,
        /// category and currency.
        /// </summary>
        private DynamicQuery<ReceiveMoneyTxnDto> ReceiveMoneyQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // All four joins are left joins, so a receipt with no card, payment method, category
            // or foreign currency is still returned, with that link's fields null, which the
            // nullable types in the link DTOs allow. ReceiptNumber comes from the event's
            // Description field.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card).On(BusinessEventFields.CardId == CardFields.RecordId)
                    .LeftJoin(factory.PaymentMethod).On(BusinessEventFields.PaymentMethodId == PaymentMethodFields.RecordId)
                    .LeftJoin(factory.Category).On(BusinessEventFields.CategoryId == CategoryFields.RecordId)
                    .LeftJoin(factory.Currency).On(BusinessEventFields.ForeignCurrencyId == CurrencyFields.RecordId))
                .Select(() => new ReceiveMoneyTxnDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    AccountId = BusinessEventFields.AccountId.ToValue<int>(),
                    ReceiptNumber = BusinessEventFields.Description.ToValue<string>(),
                    Date = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    CachedAmount = BusinessEventFields.CachedAmount.ToValue<decimal>(),
                    CachedTaxAmount = BusinessEventFields.CachedTaxAmount.ToValue<decimal>(),
                    IsTaxInclusive = BusinessEventFields.IsTaxInclusive.ToValue<bool?>(),
                    PaymentMethod = PaymentMethodFields.Description.ToValue<string>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    Contact = new CardLinkDto
                    {
                        RecordId = CardFields.RecordId.ToValue<int?>(),
                        UID = CardFields.Uid.ToValue<Guid?>(),
                        Name = CardFields.Name.ToValue<string>(),
                        Name2 = CardFields.Name2.ToValue<string>(),
                        Company = CardFields.CompanyName.ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.ToValue<bool?>(),
                        CardType = CardFields.CardType.ToValue<CardType?>(),
                        DisplayID = CardFields.CardIdentifier.ToValue<string>()
                    },
                    Category = new CategoryLinkQueryDto
                    {
                        Uid = CategoryFields.Uid.ToValue<Guid?>(),
                        Name = CategoryFields.CategoryName.ToValue<string>(),
                        DisplayID = CategoryFields.CategoryNumber.ToValue<string>()
                    },
                    Currency = new CurrencyLinkQueryDto
                    {
                        Uid = CurrencyFields.Uid.ToValue<Guid?>(),
                        Code = CurrencyFields.Code.ToValue<string>(),
                        Name = CurrencyFields.Name.ToValue<string>()
                    }
                })
                .Where(BusinessEventFields.Type == ReceiveMoneyEventType);
            // The caller's predicate is ANDed onto the type condition, so it can narrow the
            // receipts but never admit other event types.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>The lines of the receive money transactions that pass the predicate, with their job and tax.</summary>
        private DynamicQuery<ReceiveMoneyTxnLineDto> ReceiveMoneyLineQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner join to the parent event is what lets the type condition, and any caller
            // predicate on header fields, filter lines. Job and tax are left-joined, so a line
            // with no job or no tax transaction is kept, with JobUid and TaxAmount null. Lines are
            // ordered by their record id, not by LineNumber.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.Job).On(BusinessEventLineFields.JobId == JobFields.RecordId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.BusinessEventLineId == BusinessEventLineFields.RecordId)
                    .LeftJoin(factory.TaxCode).On(TaxTransactionFields.TaxCodeId == TaxCodeFields.RecordId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId))
                .Select(() => new ReceiveMoneyTxnLineDto
                {
                    ReceiveRecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    RowID = BusinessEventLineFields.RecordId.ToValue<int>(),
                    ChangeCtr = BusinessEventLineFields.ChangeCtr.ToValue<byte[]>(),
                    LineNumber = BusinessEventLineFields.LineNumber.ToValue<int>(),
                    AccountId = BusinessEventLineFields.AccountId.ToValue<int>(),
                    JobUid = JobFields.Uid.ToValue<Guid?>(),
                    JobNumber = JobFields.Identifier.ToValue<string>(),
                    JobName = JobFields.Name.ToValue<string>(),
                    TaxCodeUid = TaxCodeFields.Uid.ToValue<Guid>(),
                    TaxCodeCode = TaxCodeFields.Code.ToValue<string>(),
                    Memo = BusinessEventLineFields.Description.ToValue<string>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    TaxAmount = TaxTransactionComponentFields.Amount.ToValue<decimal?>(),
                    UnitCount = BusinessEventLineFields.UnitCount.ToValue<decimal?>()
                })
                .Where(BusinessEventFields.Type == ReceiveMoneyEventType)
                .OrderBy(BusinessEventLineFields.RecordId.Ascending());
            // Giving this and the header query the same predicate selects the lines of the same
            // receipts, as long as it tests only BusinessEvent fields.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
