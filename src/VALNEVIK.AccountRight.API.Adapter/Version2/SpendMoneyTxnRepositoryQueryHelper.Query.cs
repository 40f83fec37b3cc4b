/*
 * Defines the QuerySpec queries that read spend money transactions, the business events of
 * CashPaymentEventType. A key query finds one by UID. A header query joins in the payee card,
 * category and currency. A line query joins in job and tax. Each query applies the type condition
 * itself and then ANDs in the caller's predicate, so a filter narrows the payments but cannot
 * reach other event types. Lines point back to their payment through SpendMoneyTxnRecordID, and
 * all queries are returned unexecuted.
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

    internal partial class SpendMoneyTxnRepositoryQueryHelper
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException on a key that is not a GUID; the type condition
            // keeps a UID belonging to another event type from being found.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(
                BusinessEventFields.Uid == Guid.Parse(surrogateKey) & BusinessEventFields.Type == CashPaymentEventType);
        }

        /// <summary>
        /// The spend money transactions (cash payments) that pass the predicate, with their payee, category and currency.
        /// </summary>
        private DynamicQuery<SpendMoneyTxnDto> SpendMoneyTxnQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Left joins keep payments without a card, category or foreign currency, with those
            // link fields null. Several generic event columns take spend money meanings here:
            // Description is the cheque number, DocumentActionIntended the delivery status, and
            // Text01 to Text03 the statement particulars, code and reference. Unlike the receive
            // money header query, no payment method is joined.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card).On(BusinessEventFields.CardId == CardFields.RecordId)
                    .LeftJoin(factory.Category).On(BusinessEventFields.CategoryId == CategoryFields.RecordId)
                    .LeftJoin(factory.Currency).On(BusinessEventFields.ForeignCurrencyId == CurrencyFields.RecordId))
                .Select(() => new SpendMoneyTxnDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    CachedAmount = BusinessEventFields.CachedAmount.ToValue<decimal>(),
                    CachedTaxAmount = BusinessEventFields.CachedTaxAmount.ToValue<decimal>(),
                    ChequeNumber = BusinessEventFields.Description.ToValue<string>(),
                    ChequePrinted = BusinessEventFields.ChequeAlreadyPrinted.ToValue<bool>(),
                    Date = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    DeliveryStatus = BusinessEventFields.DocumentActionIntended.ToValue<int>(),
                    AccountId = BusinessEventFields.AccountId.ToValue<int>(),
                    Address = BusinessEventFields.Address.ToValue<string>(),
                    StatementParticulars = BusinessEventFields.Text01.ToValue<string>(),
                    StatementCode = BusinessEventFields.Text02.ToValue<string>(),
                    StatementReference = BusinessEventFields.Text03.ToValue<string>(),
                    IsTaxInclusive = BusinessEventFields.IsTaxInclusive.ToValue<bool?>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    ContactLinkDto = new CardLinkDto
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
                .Where(BusinessEventFields.Type == CashPaymentEventType);
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>The lines of the spend money transactions that pass the predicate, with their job and tax.</summary>
        private DynamicQuery<SpendMoneyTxnLineDto> SpendMoneyTxnLinesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Lines reach their payment through the inner join on ParentId, which is what lets the
            // type condition and any predicate on payment fields select lines. Job and tax are
            // left-joined, so a line with no job keeps null job fields. Rows are ordered by line
            // record id rather than LineNumber.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.Job).On(BusinessEventLineFields.JobId == JobFields.RecordId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.BusinessEventLineId == BusinessEventLineFields.RecordId)
                    .LeftJoin(factory.TaxCode).On(TaxTransactionFields.TaxCodeId == TaxCodeFields.RecordId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId))
                .Select(() => new SpendMoneyTxnLineDto
                {
                    SpendMoneyTxnRecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    LineRecordId = BusinessEventLineFields.RecordId.ToValue<int>(),
                    ChangeCtr = BusinessEventLineFields.ChangeCtr.ToValue<byte[]>(),
                    AccountId = BusinessEventLineFields.AccountId.ToValue<int>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    UnitCount = BusinessEventLineFields.UnitCount.ToValue<decimal?>(),
                    Memo = BusinessEventLineFields.Description.ToValue<string>(),
                    JobUid = JobFields.Uid.ToValue<Guid?>(),
                    JobNumber = JobFields.Identifier.ToValue<string>(),
                    JobName = JobFields.Name.ToValue<string>(),
                    TaxCodeUid = TaxCodeFields.Uid.ToValue<Guid>(),
                    TaxCodeCode = TaxCodeFields.Code.ToValue<string>(),
                    TaxAmount = TaxTransactionComponentFields.Amount.ToValue<decimal>()
                })
                .Where(BusinessEventFields.Type == CashPaymentEventType)
                .OrderBy(BusinessEventLineFields.RecordId.Ascending());
            // Giving this and the header query the same predicate over BusinessEvent fields yields
            // the lines of the same payments.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
