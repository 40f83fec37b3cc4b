/*
 * Holds the parts of the sale quote query helper shared by every layout: the key lookup by UID and
 * the form info built from it, the projections of the fields every quote and every line has, and
 * the subtotal query of line amounts and taxes. The projections read Card and SaleQuoteProperty
 * under the class's aliases, so whatever query uses them must join those tables under the same
 * aliases. The subtotal query is narrowed to the helper's layout, a caller's predicate and the
 * OData filter, and is returned unexecuted.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteRepositoryQueryHelperBaseEx<T, TDto, TLineDto>
    {
        /// <summary>
        /// Finds the quote whose Uid is the surrogate key; Guid.Parse throws on null or on a key
        /// that is not a GUID.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<SaleQuoteEntity>(SaleQuoteFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The quote's record, which its form document is printed from.
        /// </summary>
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            // The context must be an ApiCompanyFile; the cast throws InvalidCastException
            // otherwise.
            var recordId = GetPrimaryKeyValue((ApiCompanyFile)context, id.ToString());

            // An id with no record gives null.
            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }

        /// <summary>
        /// The fields of a quote of any layout: the quote, its customer, salesperson, terms, referral source and the
        /// properties joined as AliasLayout and AliasIsTaxInclusive.
        /// </summary>
        private static Expression<Func<TDto>> QuotesExpression()
        {
            // Card is read twice, as customer and as salesperson, and SaleQuoteProperty twice, as
            // layout and as tax-inclusive flag; the alias on each field picks which join its value
            // comes from, so the two ValueInt reads differ only by alias. Term and link fields are
            // nullable, so a quote without terms or a salesperson still projects. BalanceDue is
            // not a column: it is the class's BalanceDue expression wrapped as a field of that
            // name.
            return () => new TDto
            {
                RecordId = SaleQuoteFields.RecordId.ToValue<int>(),
                ChangeCtr = SaleQuoteFields.ChangeCtr.ToValue<byte[]>(),
                UID = SaleQuoteFields.Uid.ToValue<Guid>(),
                Description = SaleQuoteFields.Description.ToValue<string>(),
                IsTaxInclusive = SaleQuotePropertyFields.ValueInt.SetObjectAlias(AliasIsTaxInclusive).ToValue<bool?>(),
                LayoutValue = SaleQuotePropertyFields.ValueInt.SetObjectAlias(AliasLayout).ToValue<LayoutType?>(),
                Date = SaleQuoteFields.DateOccurred.ToValue<DateTime>(),
                CustomerPurchaseOrderNumber = SaleQuoteFields.ReferenceForCard.ToValue<string>(),
                Customer = new CardLinkDto
                {
                    UID = CardFields.Uid.SetObjectAlias(AliasCustomer).ToValue<Guid?>(),
                    Name = CardFields.Name.SetObjectAlias(AliasCustomer).ToValue<string>(),
                    Name2 = CardFields.Name2.SetObjectAlias(AliasCustomer).ToValue<string>(),
                    Company = CardFields.CompanyName.SetObjectAlias(AliasCustomer).ToValue<string>(),
                    IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasCustomer).ToValue<bool?>(),
                    DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasCustomer).ToValue<string>()
                },
                ChargeForLatePayment = TermFields.ChargeForLatePayment.ToValue<double?>(),
                DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double?>(),
                NumberOfDaysForDiscount = TermFields.NumberOfDaysForDiscount.ToValue<int?>(),
                NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                PaymentType = TermFields.PaymentType.ToValue<short?>(),
                CachedTaxAmount = SaleQuoteFields.CachedTaxAmount.ToValue<decimal>(),
                CachedAmount = SaleQuoteFields.CachedAmount.ToValue<decimal>(),
                CategoryId = SaleQuoteFields.CategoryId.ToValue<int?>(),
                Salesperson = new CardLinkDto
                {
                    UID = CardFields.Uid.SetObjectAlias(AliasSalesperson).ToValue<Guid?>(),
                    Name = CardFields.Name.SetObjectAlias(AliasSalesperson).ToValue<string>(),
                    Name2 = CardFields.Name2.SetObjectAlias(AliasSalesperson).ToValue<string>(),
                    Company = CardFields.CompanyName.SetObjectAlias(AliasSalesperson).ToValue<string>(),
                    IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSalesperson).ToValue<bool?>(),
                    DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSalesperson).ToValue<string>()
                },
                Memo = SaleQuoteFields.Memo.ToValue<string>(),
                ReferralSource = ReferralSourceFields.Description.ToValue<string>(),
                BalanceDue = new EntityField2("BalanceDue", BalanceDue).ToValue<decimal>(),
                CurrencyId = SaleQuoteFields.ForeignCurrencyId.ToValue<int?>(),
                LastModified = SaleQuoteFields.LastModified.ToValue<DateTime>(),
                Status = SaleQuoteFields.Status.ToValue<int>()
            };
        }

        /// <summary>
        /// The fields every quote line has.
        /// </summary>
        private static Expression<Func<TLineDto>> QuoteLinesExpression()
        {
            // UnitPrice and UnitPriceInclusive are read from the UnitAmount and
            // UnitAmountInclusive columns, and Type is read as the SaleQuoteLineTypes enum.
            return () => new TLineDto
            {
                RecordId = SaleQuoteLineFields.RecordId.ToValue<int>(),
                ParentSaleQuoteId = SaleQuoteLineFields.ParentSaleQuoteId.ToValue<int>(),
                Type = SaleQuoteLineFields.Type.ToValue<SaleQuoteLineTypes>(),
                Description = SaleQuoteLineFields.Description.ToValue<string>(),
                ChangeCtr = SaleQuoteLineFields.ChangeCtr.ToValue<byte[]>(),
                LineNumber = SaleQuoteLineFields.LineNumber.ToValue<int>(),
                UnitCount = SaleQuoteLineFields.UnitCount.ToValue<decimal?>(),
                UnitOfMeasure = SaleQuoteLineFields.UnitOfMeasure.ToValue<string>(),
                UnitPrice = SaleQuoteLineFields.UnitAmount.ToValue<decimal?>(),
                UnitPriceInclusive = SaleQuoteLineFields.UnitAmountInclusive.ToValue<decimal?>(),
                DiscountPercent = SaleQuoteLineFields.DiscountPercent.ToValue<decimal?>()
            };
        }

        /// <summary>
        /// The amount and tax of each line of the quotes (of the helper's layout) that pass the predicate and the OData
        /// filter: a row per tax component of a line (one with no tax for a line without).
        /// </summary>
        private DynamicQuery<SubTotalQueryDto> FetchSubTotalLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // The joins set the row count: the inner join to lines drops quotes that have no
            // lines, and the left joins to tax transaction and component give one row per
            // component. A line of Amount 100 with tax components 10 and 5 comes back as two rows,
            // both with Amount 100, one with TaxAmount 10 and one with 5. An untaxed line comes
            // back once, with null TaxAmount and TaxCodeId.
            var factory = new QueryFactory();
            // The layout property is joined under AliasLayout through BuildLayoutJoin, and
            // AppendODataRelatedJoins adds the joins the OData filter needs to the same From
            // chain. The layout filter and the caller's predicate are ANDed.
            var query = factory.Create()
                .From(factory.SaleQuote
                    .LeftJoin(factory.SaleQuoteProperty.As(AliasLayout)).On(BuildLayoutJoin())
                    .InnerJoin(factory.SaleQuoteLine).On(SaleQuoteLineFields.ParentSaleQuoteId == SaleQuoteFields.RecordId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.SaleQuoteLineId == SaleQuoteLineFields.RecordId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new SubTotalQueryDto
                {
                    ParentSaleQuoteId = SaleQuoteLineFields.ParentSaleQuoteId.ToValue<int>(),
                    RecordId = SaleQuoteLineFields.RecordId.ToValue<int>(),
                    Type = SaleQuoteLineFields.Type.ToValue<SaleQuoteLineTypes>(),
                    Amount = SaleQuoteLineFields.Amount.ToValue<decimal?>(),
                    TaxAmount = TaxTransactionComponentFields.Amount.ToValue<decimal?>(),
                    TaxCodeId = TaxTransactionFields.TaxCodeId.ToValue<int?>()
                })
                .Where(ApplyLayoutFilter())
                .AndWhere(filterPredicate);
            // The OData where clause is added last, on top of both filters, and the query is
            // returned unexecuted.
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
