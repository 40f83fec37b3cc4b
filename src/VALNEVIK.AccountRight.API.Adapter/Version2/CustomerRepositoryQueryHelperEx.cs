/*
 * Reads customer cards and maps them, with their selling, credit, payment and tax details, into
 * Customer contracts. GetEntities fills four per-call lookup dictionaries (tax codes, accounts,
 * currencies and overdue totals per customer) before handing off to the base query. MapEntity then
 * reads those dictionaries, so they must be loaded by GetEntities before any mapping happens.
 * CombinedExpression and CombinedExpressionRelatedJoins add customer-specific projection and joins
 * to the base contact query.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using Customer = VALNEVIK.AccountRight.API.Version2.Contracts.Customer;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using CustomerDto = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.CustomerSellingDetailEntity;
using CustomerCredit = VALNEVIK.AccountRight.API.Version2.Contracts.CustomerCredit;
using CustomerPaymentDetails = VALNEVIK.AccountRight.API.Version2.Contracts.CustomerPaymentDetails;
using CardEntity = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.CardEntity;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using AccountEntity = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.AccountEntity;
using CommentEntity = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.CommentEntity;
using AddressDto = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.AddressEntity;
using TaxCodeEntity = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.TaxCodeEntity;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Utilities;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class CustomerRepositoryQueryHelperEx : ContactRepositoryQueryHelperBaseEx<Customer, CustomerDto>
    {
        /// <summary>
        /// The Card table is joined a second time for the salesperson, so that join needs its own
        /// alias to tell its columns apart from the customer's own Card row.
        /// </summary>
        const string AliasSalesPerson = "alias_salesperson";

        public CustomerRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }
        /// <summary>
        /// Limits the base contact query to cards whose type is Customer.
        /// </summary>
        protected override IPredicate FilterAllowedCardTypes()
        {
            return CardFields.CardType == CardType.Customer;
        }

        /// <summary>
        /// Tax code links keyed by record id, reloaded on each GetEntities call and read by
        /// MapEntity.
        /// </summary>
        Dictionary<int, TaxCodeLinkAndType> _taxCodes;

        Dictionary<int, AccountLink> _accounts;

        Dictionary<int, CurrencyLink> _currencies;

        /// <summary>
        /// Sum of overdue unpaid invoice balances per customer id, filled in GetEntities and read
        /// by MapEntity.
        /// </summary>
        Dictionary<int, decimal?> _customerPastDues;

        /// <summary>
        /// The lookup fields are filled inside a single adapter scope before calling the base
        /// query, so MapEntity has data for the current company file.
        /// </summary>
        protected override IEnumerable<Customer> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                _taxCodes = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
                _accounts = AdapterLinkHelpers.GetAccountLinks(adapter);
                _currencies = AdapterLinkHelpers.GetCurrencyLinks(adapter);
                // An invoice counts as past due when its terms date, worked out from payment type,
                // days until due and invoice date, is earlier than now. Example: invoices of 100
                // and 50 for customer 7, both overdue, give _customerPastDues[7] = 150.
                _customerPastDues = adapter.FetchQuery<CustomerInvoiceDto>(GetUnpaidCustomerInvoices(filterPredicate))
                    .Where(inv => TermVO.GetTermsDate(inv.PaymentType.GetValueOrDefault(),
                               inv.NumberOfDaysForBalanceDue.GetValueOrDefault(), inv.DateOccurred) < DateTime.Now)
                    .GroupBy(inv => inv.CustomerId)
                    .ToDictionary(g => g.Key, g => g.Sum(i => i.CurrentBalance));
            }

            // The lookup fields must already be set at this point, because MapEntity reads them.
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override void MapEntity(Customer entity, CustomerDto x, ComplianceRegion region)
        {
            // The base mapping runs first, and Available below reads entity.CurrentBalance after
            // it.
            base.MapEntity(entity, x, region);

            entity.SellingDetails = new CustomerSellingDetails()
            {
                Credit = new CustomerCredit()
                {
                    Limit = x.CreditLimit,
                    OnHold = x.IsOnHold,
                    Available = x.CreditLimit - entity.CurrentBalance,
                    PastDue = _customerPastDues.GetValueElseDefault(x.RecordId).GetValueOrDefault()
                },
                FreightTaxCode = _taxCodes[x.FreightTaxCodeId.GetValueOrDefault()].Maybe(a => a.TaxCodeLink),
                HourlyBillingRate = x.BillingRate,
                IncomeAccount = _accounts[x.IncomeAccountId.GetValueOrDefault()],
                InvoiceDelivery = (DocumentAction?)x.InvoiceDeliveryType,
                ItemPriceLevel = x.PriceLevelName,
                Memo = x.Memo,
                PrintedForm = x.PrintedForm,
                ReceiptMemo = x.Memo,
                SaleComment = x.SaleComment,
                SaleLayout = (InvoiceLayoutType)x.InvoiceLayoutType,
                SalesPerson = x.Salesperson.ConvertToCardLink<EmployeeLink>(),
                ShippingMethod = x.ShippingMethod,
                TaxCode = _taxCodes[x.TaxCodeId.GetValueOrDefault()].TaxCodeLink,
                TaxIdNumber = x.TaxIdNumber,
                Terms = x.BalanceDueDate.HasValue ? new CustomerTerms
                {
                    BalanceDueDate = x.BalanceDueDate.GetValueOrDefault(),
                    DiscountDate = x.DiscountDate.GetValueOrDefault(),
                    DiscountForEarlyPayment = x.DiscountForEarlyPayment.GetValueOrDefault(),
                    MonthlyChargeForLatePayment = x.MonthlyChargeForLatePayment.GetValueOrDefault(),
                    PaymentIsDue = (TermsPaymentType)(int)x.PaymentIsDue.GetValueOrDefault(),
                    VolumeDiscount = x.VolumeDiscount
                } : null,
                UseCustomerTaxCode = x.UseCustomerTaxCode
            };

            entity.PaymentDetails = x.BSBNumber.Maybe(_ => new CustomerPaymentDetails
            {
                BSBNumber = x.BSBNumber,
                BankAccountName = x.BankAccountName,
                BankAccountNumber = x.BankAccountNumber,
                CardNumber = x.CardNumber,
                Method = x.Method,
                NameOnCard = x.NameOnCard,
                Notes = x.PaymentDetailNotes
            });

            // ABN and ABN branch are copied only for the Australian compliance region. Other
            // regions leave them unset.
            if (region == ComplianceRegion.Australia)
            {
                entity.SellingDetails.ABN = x.AbnNumber;
                entity.SellingDetails.ABNBranch = x.AbnBranch;
            }

            // As with the other lookups, a null CurrencyId is looked up under key 0.
            entity.ForeignCurrency = _currencies[x.CurrencyId.GetValueOrDefault()];
        }

        protected override Expression<Func<CustomerDto>> CombinedExpression()
        {
            // Merges the base contact projection and the customer projection into one expression,
            // so a single query fills every CustomerDto field.
            var exp = new Combiner<CustomerDto>(base.CombinedExpression(), CustomerExpression());
            return exp.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // The inner join keeps only cards that have a customer selling detail row. The left
            // joins keep customers that have no price level, comment, salesperson, shipping
            // method, terms or payment details. The salesperson join matches on the aliased Card
            // columns rather than the customer's own.
            return currentJoinOperand
                .InnerJoin(factory.CustomerSellingDetail).On(CustomerSellingDetailFields.CustomerId == CardFields.RecordId)
                .LeftJoin(factory.PriceLevel).On(CustomerSellingDetailFields.PriceLevelId == PriceLevelFields.RecordId)
                .LeftJoin(factory.Comment).On(CustomerSellingDetailFields.CommentId == CommentFields.RecordId)
                .LeftJoin(factory.Card.As(AliasSalesPerson)).On(CustomerSellingDetailFields.SalesPersonId == CardFields.RecordId.SetObjectAlias(AliasSalesPerson))
                .LeftJoin(factory.ShippingMethod).On(CustomerSellingDetailFields.ShippingMethodId == ShippingMethodFields.RecordId)
                .LeftJoin(factory.Term).On(CustomerSellingDetailFields.TermsId == TermFields.RecordId)
                .LeftJoin(factory.PaymentDetail).On(CardFields.PaymentDetailsId == PaymentDetailFields.RecordId)
                .LeftJoin(factory.PaymentMethod).On(PaymentDetailFields.PaymentMethodId == PaymentMethodFields.RecordId);
        }
    }
}
