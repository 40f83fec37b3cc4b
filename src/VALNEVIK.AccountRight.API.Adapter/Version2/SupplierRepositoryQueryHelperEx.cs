/*
 * Loads supplier cards from a company file and maps each SupplierDto row onto a Supplier entity.
 * GetEntities opens one adapter and fills four lookup dictionaries: tax codes, accounts,
 * currencies, and overdue balances per supplier. It then hands the query to base.GetEntities.
 * MapEntity indexes those dictionaries, so GetEntities must fill them on the same instance before
 * any MapEntity call. The compliance region decides whether the ABN and the NZ statement fields
 * are copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http.OData.Query;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.Entities;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;
using PurchaseLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class SupplierRepositoryQueryHelperEx
        : ContactRepositoryQueryHelperBaseEx<Supplier, SupplierDto>
    {
        /// <summary>
        /// Keyed by record id. MapEntity indexes these directly and looks up a null id as 0, so an
        /// absent key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, TaxCodeLinkAndType> _taxCodes;
        private Dictionary<int, AccountLink> _accounts;
        private Dictionary<int, CurrencyLink> _currencies;
        /// <summary>
        /// Per supplier id, the summed CurrentBalance of unpaid purchases whose terms date has
        /// passed. Suppliers with none are absent, and MapEntity reads that as 0.
        /// </summary>
        private Dictionary<int, decimal?> _supplierPastDues;

        public SupplierRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Restricts the base card queries to supplier cards.
        /// </summary>
        protected override IPredicate FilterAllowedCardTypes()
        {
            return CardFields.CardType == CardType.Supplier;
        }

        protected override IEnumerable<Supplier> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // The lookups use their own adapter, which is disposed before base.GetEntities runs.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                _taxCodes = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
                _accounts = AdapterLinkHelpers.GetAccountLinks(adapter);
                _currencies = AdapterLinkHelpers.GetCurrencyLinks(adapter);
                // A purchase is overdue when the due date from its payment type, day count and
                // DateOccurred is before now; a null type or day count counts as 0. The purchases
                // are limited by the same filter predicate. Example: overdue balances of 100 and
                // 50 for supplier 7 give _supplierPastDues[7] = 150.
                _supplierPastDues = adapter.FetchQuery(GetUnpaidSupplierPurchases(filterPredicate))
                    .Where(inv => TermVO.GetTermsDate(inv.PaymentType ?? 0,
                                                      inv.NumberOfDaysForBalanceDue ??
                                                      0, inv.DateOccurred) < DateTime.Now)
                    .GroupBy(inv => inv.SupplierId)
                    .ToDictionary(g => g.Key, g => g.Sum(i => i.CurrentBalance));
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override void MapEntity(Supplier entity, SupplierDto x, ComplianceRegion region)
        {
            // The base maps the shared contact fields first; entity and supplier name the same
            // object.
            base.MapEntity(entity, x, region);

            var supplier = entity;

            // Available credit is the limit less CurrentBalance, e.g. limit 1000 and balance 250
            // give 750. A null CostPerHour becomes 0. The enum casts do not check their input.
            supplier.BuyingDetails = new SupplierBuyingDetails
            {
                CostPerHour = x.CostPerHour ?? 0m,
                Credit = new SupplierCredit
                {
                    Limit = x.CreditLimit,
                    Available = x.CreditLimit - entity.CurrentBalance,
                    PastDue = _supplierPastDues.GetValueElseDefault(x.RecordId) ?? 0m
                },
                ExpenseAccount = _accounts[x.ExpenseAccountId ?? 0],
                FreightTaxCode = _taxCodes[x.FreightTaxCodeId ?? 0].TaxCodeLink,
                IsReportable = x.IsReportable ?? false,
                PaymentMemo = x.PaymentMemo,
                PrintedForm = x.PrintedForm,
                PurchaseComment = x.PurchaseComment,
                PurchaseLayout = (PurchaseLayoutType)x.PurchaseLayout,
                PurchaseOrderDelivery = (DocumentAction)x.PurchaseOrderDelivery,
                ShippingMethod = x.ShippingMethod,
                SupplierBillingRate = x.SupplierBillingRate,
                TaxCode = _taxCodes[x.TaxCodeId ?? 0].TaxCodeLink,
                TaxIdNumber = x.TaxIdNumber,
                Terms = new SupplierTerms
                {
                    BalanceDueDate = x.Terms.BalanceDueDate,
                    DiscountDate = x.Terms.DiscountDate,
                    DiscountForEarlyPayment = x.Terms.DiscountForEarlyPayment,
                    PaymentIsDue = (TermsPaymentType)x.Terms.PaymentIsDue,
                    VolumeDiscount = x.Terms.VolumeDiscount ?? 0
                },
                UseSupplierTaxCode = x.UseSupplierTaxCode
            };

            // Payment details and the nested refund are built only when their ids are non-null.
            // The PaymentDetails and Refund objects themselves are dereferenced either way.
            supplier.PaymentDetails = x.PaymentDetails.SupplierPaymentDetailsId == null ? null : new SupplierPaymentDetails
            {
                BSBNumber = x.PaymentDetails.BSBNumber,
                BankAccountName = x.PaymentDetails.BankAccountName,
                BankAccountNumber = x.PaymentDetails.BankAccountNumber,
                Refund = x.PaymentDetails.Refund.PaymentDetailsId == null ? null : new SupplierRefundDetails
                {
                    CardNumber = x.PaymentDetails.Refund.CardNumber,
                    NameOnCard = x.PaymentDetails.Refund.NameOnCard,
                    Notes = x.PaymentDetails.Refund.Notes,
                    PaymentMethod = x.PaymentDetails.Refund.PaymentMethod
                },
                StatementText = x.PaymentDetails.StatementText
            };

            // ABN fields are copied only for AU files.
            if (region == ComplianceRegion.AU)
            {
                entity.BuyingDetails.ABN = x.ABN;
                entity.BuyingDetails.ABNBranch = x.ABNBranch;
            }

            // Skipped when the step above left PaymentDetails null.
            if (entity.PaymentDetails != null)
            {
                entity.PaymentDetails.ComplianceRegion = VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CompanyFileHelper.GetComplianceRegion(region);
                entity.PaymentDetails.NZStatementExtension.ExtensionIsInternallySupported = true;

                // Statement code and reference are copied only for NZ, while StatementText is
                // copied for every region above.
                if (region == ComplianceRegion.NZ)
                {
                    entity.PaymentDetails.StatementCode = x.PaymentDetails.StatementCode;
                    entity.PaymentDetails.StatementReference = x.PaymentDetails.StatementReference;
                }
            }

            // A null CurrencyId is looked up as key 0, the same as the account and tax code
            // lookups.
            entity.ForeignCurrency = _currencies[x.CurrencyId ?? 0];
        }

        /// <summary>
        /// Passes the base contact projection and SupplierExpression to Combiner and returns the
        /// single projection it produces.
        /// </summary>
        protected override Expression<Func<SupplierDto>> CombinedExpression()
        {
            return new Combiner<SupplierDto>(base.CombinedExpression(), SupplierExpression()).CombinedExpression;
        }

        /// <summary>
        /// The inner joins drop any supplier card that lacks a buying detail row or a terms row.
        /// Comment, shipping method, payment, banking and payment method rows are left joins, so
        /// when they are absent their columns come back null.
        /// </summary>
        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory,
                                                                       IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand
                .InnerJoin(factory.SupplierBuyingDetail).On(SupplierBuyingDetailFields.SupplierId == CardFields.RecordId)
                .InnerJoin(factory.Term).On(SupplierBuyingDetailFields.TermsId == TermFields.RecordId)
                .LeftJoin(factory.Comment).On(SupplierBuyingDetailFields.CommentId == CommentFields.RecordId)
                .LeftJoin(factory.ShippingMethod).On(SupplierBuyingDetailFields.ShippingMethodId == ShippingMethodFields.RecordId)
                .LeftJoin(factory.SupplierPaymentDetail).On(SupplierPaymentDetailFields.SupplierId == CardFields.RecordId)
                .LeftJoin(factory.BankingDetail).On(SupplierPaymentDetailFields.BankingDetailsId == BankingDetailFields.RecordId)
                .LeftJoin(factory.PaymentDetail).On(CardFields.PaymentDetailsId == PaymentDetailFields.RecordId)
                .LeftJoin(factory.PaymentMethod).On(PaymentDetailFields.PaymentMethodId == PaymentMethodFields.RecordId);
        }

    }
}
