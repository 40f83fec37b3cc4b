/*
 * Builds the version 2 queries for customer payments, which are receive payment business events.
 * There is a key lookup by UID, a query for the payments with their customer and payment method,
 * one for their lines with the invoice or order each pays, and one for the lowest line type of
 * each paid invoice. The query methods all take the caller's QueryFactory and predicate, and
 * ReceivePayment restricts each one to receive payment events. Payments are sorted by record id,
 * and lines by payment record id and then line number.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CustomerPaymentRepositoryQueryHelperEx
    {
        /// <summary>
        /// Alias for the business event table when it is joined as the paid invoice, so its columns
        /// stay apart from the payment's own event row.
        /// </summary>
        private const string AliasInvoice = "alias_invoice";
        /// <summary>
        /// Alias for the payment lines when they are joined to the lines of the invoices they pay.
        /// </summary>
        private const string AliasPaymentLine = "alias_paymentLine";

        /// <summary>
        /// Shared by every query here; in each one it tests the unaliased business event, which is
        /// the payment.
        /// </summary>
        private static readonly IPredicate ReceivePayment = BusinessEventFields.Type == (int)BusinessEventOfType.ReceivePayment;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException when surrogateKey is not a GUID. A UID that
            // belongs to another kind of event finds nothing.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & ReceivePayment);
        }

        /// <summary>
        /// The customer payments (receive payments) the filter selects, with their customer and payment method.
        /// </summary>
        private DynamicQuery<CustomerPaymentQueryDto> PaymentQuery(QueryFactory factory, IPredicate filterPredicate)
        {
            // Card and payment method are left joins, so a payment without either is still listed,
            // with null customer fields or a null PaymentMethod. RowVersion turns the change
            // counter into a long inside the projection.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card).On(BusinessEventFields.CardId == CardFields.RecordId)
                    .LeftJoin(factory.PaymentMethod).On(BusinessEventFields.PaymentMethodId == PaymentMethodFields.RecordId))
                .Select(() => new CustomerPaymentQueryDto
                {
                    PaymentId = BusinessEventFields.RecordId.ToValue<int>(),
                    RowVersion = BusinessEventFields.ChangeCtr.ToValue<byte[]>().ToLong(),
                    Uid = BusinessEventFields.Uid.ToValue<Guid?>(),
                    Customer = new CardLinkDto
                    {
                        UID = CardFields.Uid.ToValue<Guid?>(),
                        Name = CardFields.Name.ToValue<string>(),
                        Name2 = CardFields.Name2.ToValue<string>(),
                        Company = CardFields.CompanyName.ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.ToValue<string>()
                    },
                    AccountId = BusinessEventFields.AccountId.ToValue<int>(),
                    ReceiptNumber = BusinessEventFields.Description.ToValue<string>(),
                    DateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    PaymentMethod = PaymentMethodFields.Description.ToValue<string>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    AmountReceived = BusinessEventFields.CachedAmount.ToValue<decimal?>(),
                    AmountReceivedForeign = BusinessEventFields.CachedAmountForeign.ToValue<decimal?>(),
                    ForeignCurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                    CurrencyExchangeRate = BusinessEventFields.CurrencyExchangeRate.ToValue<decimal?>(),
                    TransactionUid = BusinessEventFields.TransactionUid.ToValue<Guid?>()
                })
                .Where(ReceivePayment)
                .OrderBy(BusinessEventFields.RecordId.Ascending());
            // The caller's predicate is added with AndWhere, so it narrows the receive payments
            // and cannot widen them.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The lines of those payments, each with the invoice or order it pays.
        /// </summary>
        private DynamicQuery<CustomerPaymentLineQueryDto> PaymentLinesQuery(QueryFactory factory, IPredicate filterPredicate)
        {
            // The inner join to the parent event lets ReceivePayment test each line's payment.
            // Invoice and order are left-joined, so a line that names neither still appears with
            // null invoice and order fields.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.BusinessEvent.As(AliasInvoice)).On(BusinessEventLineFields.SaleEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasInvoice))
                    .LeftJoin(factory.SaleOrder).On(BusinessEventLineFields.SaleOrderId == SaleOrderFields.RecordId))
                .Select(() => new CustomerPaymentLineQueryDto
                {
                    PaymentId = BusinessEventLineFields.ParentId.ToValue<int>(),
                    RecordId = BusinessEventLineFields.RecordId.ToValue<int>(),
                    Type = BusinessEventLineFields.Type.ToValue<int>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    AmountForeign = BusinessEventLineFields.AmountForeign.ToValue<decimal?>(),
                    InvoiceId = BusinessEventLineFields.SaleEventId.ToValue<int?>(),
                    InvoiceUid = BusinessEventFields.Uid.SetObjectAlias(AliasInvoice).ToValue<Guid?>(),
                    InvoiceNumber = BusinessEventFields.Description.SetObjectAlias(AliasInvoice).ToValue<string>(),
                    OrderUid = SaleOrderFields.Uid.ToValue<Guid?>(),
                    OrderNumber = SaleOrderFields.Description.ToValue<string>()
                })
                .Where(ReceivePayment)
                .OrderBy(BusinessEventLineFields.ParentId.Ascending(), BusinessEventLineFields.LineNumber.Ascending());
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The line type of each invoice those payments pay (its first kind of line: item, service, ...), keyed by the invoice.
        /// </summary>
        private DynamicQuery<Tuple<int, int, int>> InvoiceLineTypeQuery(QueryFactory factory, IPredicate filterPredicate)
        {
            // LineType is a MIN over line types computed in SQL. For example, an invoice whose
            // lines below Header have types 3 and 5 gets 3.
            var lineType = new EntityField2("LineType", new DbFunctionCall("MIN({0})", new object[] { BusinessEventLineFields.Type }));
            // The unaliased lines are invoice lines, meaning the lines whose parent is the sale
            // named by a payment line, and that payment line's parent must be a receive payment.
            // Grouping by the invoice line's ParentId gives one row per invoice even when several
            // payment lines pay it, and MIN is unchanged by the repeated rows. Both int keys of
            // the tuple hold the invoice's record id.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEventLine.As(AliasPaymentLine)).On(BusinessEventLineFields.SaleEventId.SetObjectAlias(AliasPaymentLine) == BusinessEventLineFields.ParentId)
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId.SetObjectAlias(AliasPaymentLine) == BusinessEventFields.RecordId))
                .Select(() => new Tuple<int, int, int>(BusinessEventLineFields.ParentId.ToValue<int>(), BusinessEventLineFields.ParentId.ToValue<int>(), lineType.ToValue<int>()))
                .Where(BusinessEventLineFields.Type < (int)HuxleyInvoiceLineType.Header & ReceivePayment)
                .GroupBy(BusinessEventLineFields.ParentId);
            // The caller's predicate joins the WHERE conditions, where the unaliased business
            // event is the payment.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
