/*
 * Maps an API Supplier contract onto a card aggregate and supplies the supplier-specific steps for
 * inserting one. The repository pairs a query helper with a command helper; both get the same
 * request log writer, and the command helper gets a fresh CommandContext. Mapping runs the generic
 * MapAggregate first, stamps the API UID, and then fills buying, payment and refund details in
 * that order. Each detail mapper returns early on a null input, which leaves the aggregate's
 * existing values in place rather than clearing them.
 */
using System;
using VALNEVIK.Huxley.API.Services.Entities;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.ValueObjects;
using SupplierPaymentDetails = VALNEVIK.AccountRight.API.Version2.Contracts.SupplierPaymentDetails;
using SupplierBuyingDetails = VALNEVIK.AccountRight.API.Version2.Contracts.SupplierBuyingDetails;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SupplierRepository : RepositoryEx4<VALNEVIK.AccountRight.API.Version2.Contracts.Supplier, VALNEVIK.Huxley.API.Services.Entities.ICardService, VALNEVIK.Huxley.API.Entities.ICard>
    {
        /// <summary>
        /// Each repository instance builds its own CommandContext, so no command context is shared
        /// between repositories.
        /// </summary>
        public SupplierRepository(VALNEVIK.AccountRight.API.Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter)
            : base(new SupplierRepositoryQueryHelperEx(requestLogWriter), new SupplierRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {

        }
    }

    public class SupplierRepositoryCommandHelper : CommandHelperBase4<VALNEVIK.Huxley.API.Entities.ICard, VALNEVIK.AccountRight.API.Version2.Contracts.Supplier, VALNEVIK.Huxley.API.Services.Entities.ICardService, ICommandContext>
    {
        public SupplierRepositoryCommandHelper(VALNEVIK.AccountRight.API.Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {

        }

        /// <summary>
        /// Casts the generic mapping result to ISupplier, so the aggregate must implement it or the
        /// cast throws InvalidCastException. The UID is written through ISAPICard so that
        /// GetUidFromAggregate can read it back later.
        /// </summary>
        public override VALNEVIK.Huxley.API.Entities.ICard MapApiEntityToHuxleyAggregate(VALNEVIK.AccountRight.API.Adapter.Common.ApiCompanyFile companyFile, VALNEVIK.AccountRight.API.Version2.Contracts.Supplier apiEntity,
            VALNEVIK.Huxley.API.Entities.ICard huxleyAggregate, params object[] args)
        {
            var entity = apiEntity.MapAggregate<VALNEVIK.Huxley.API.Entities.ICard>(companyFile, huxleyAggregate);
            var supplierEntity = (VALNEVIK.Huxley.API.Entities.ISupplier)entity;

            ((VALNEVIK.Huxley.Services.API.Entities.ISAPICard)supplierEntity).UID = apiEntity.UID;

            MapBuyingDetails(companyFile, supplierEntity.BuyingDetails, apiEntity.BuyingDetails);
            MapPaymentDetails(companyFile, supplierEntity.PaymentDetails, apiEntity.PaymentDetails);
            // The same API PaymentDetails object feeds both the payment details and the refund
            // details.
            MapRefundDetails(companyFile, supplierEntity.RefundDetails, apiEntity.PaymentDetails);
            return supplierEntity;
        }

        /// <summary>
        /// BSBNumber goes to BankNumber and StatementText goes to Detail1. Detail2 and Detail3 are
        /// only touched in the New Zealand case below.
        /// </summary>
        private static void MapPaymentDetails(ApiCompanyFile companyFile, VALNEVIK.Huxley.API.Entities.ISupplierPaymentDetails huxleyPaymentDetails,
            SupplierPaymentDetails apiPaymentDetails)
        {
            if (apiPaymentDetails == null)
            {
                return;
            }
            huxleyPaymentDetails.BankDetails.BankNumber = apiPaymentDetails.BSBNumber;
            huxleyPaymentDetails.BankDetails.AccountNumber = apiPaymentDetails.BankAccountNumber;
            huxleyPaymentDetails.BankDetails.AccountName = apiPaymentDetails.BankAccountName;
            huxleyPaymentDetails.BankDetails.Detail1 = apiPaymentDetails.StatementText;

            // Both conditions must hold. Otherwise Detail2 and Detail3 keep whatever the aggregate
            // already held.
            if (apiPaymentDetails.NZStatementExtension.ExtensionIsExternallyUnderstood && CompanyFileHelper.GetComplianceRegion(companyFile) == VALNEVIK.AccountRight.API.Version2.Contracts.ComplianceRegion.New_Zealand)
            {
                huxleyPaymentDetails.BankDetails.Detail2 = apiPaymentDetails.StatementCode;
                huxleyPaymentDetails.BankDetails.Detail3 = apiPaymentDetails.StatementReference;
            }
        }

        /// <summary>
        /// The target is cast to both IBankPaymentDetails and ICardPaymentDetails, so the refund
        /// details object must implement both interfaces.
        /// </summary>
        private static void MapRefundDetails(ApiCompanyFile companyFile, IPaymentDetails huxleyPaymentDetails,
            SupplierPaymentDetails apiPaymentDetails)
        {
            if (apiPaymentDetails == null)
            {
                return;
            }
            var huxleyBankPaymentDetails = (IBankPaymentDetails)huxleyPaymentDetails;
            huxleyBankPaymentDetails.BankNumber = apiPaymentDetails.BSBNumber;
            huxleyBankPaymentDetails.AccountNumber = apiPaymentDetails.BankAccountNumber;
            huxleyBankPaymentDetails.AccountName = apiPaymentDetails.BankAccountName;

            // Without a Refund, only the three bank fields are written; the payment method, card
            // and notes stay as they were.
            if (apiPaymentDetails.Refund == null)
            {
                return;
            }
            var paymentMethodService = companyFile.CreateService<IPaymentMethodService>();
            var paymentMethods = paymentMethodService.GetAllPaymentMethods();
            // Fetches every payment method and matches on exact Description equality (ordinal,
            // case-sensitive); if two share a description, the first returned wins.
            var paymentMethod =
                paymentMethods.FirstOrDefault(m => m.Description == apiPaymentDetails.Refund.PaymentMethod);
            // The bank fields have already been written by this point, so a bad method name throws
            // after the aggregate has been partly updated.
            if (paymentMethod == null)
            {
                var result = new ValidationResult(ValidationErrorCodes.InvalidReference, "Refund.PaymentMethod");
                throw new ValidationException(new List<ValidationResult>() { result });
            }

            huxleyPaymentDetails.PaymentMethodId = paymentMethod.Id;
            // The final statement of the method assigns Notes again from Refund.Notes, and that is
            // the value left in place.
            huxleyPaymentDetails.Notes = apiPaymentDetails.StatementText;
            var huxleyCardPaymentDetails = (ICardPaymentDetails)huxleyPaymentDetails;
            huxleyCardPaymentDetails.CardNumber = apiPaymentDetails.Refund.CardNumber;
            huxleyCardPaymentDetails.CardName = apiPaymentDetails.Refund.NameOnCard;
            ((IPaymentDetails)huxleyCardPaymentDetails).Notes = apiPaymentDetails.Refund.Notes;
        }

        /// <summary>
        /// One TaxCodeLookup serves both the purchase and freight tax codes. A null code falls back
        /// to the default tax code id rather than leaving the old id.
        /// </summary>
        private void MapBuyingDetails(ApiCompanyFile companyFile, VALNEVIK.Huxley.API.Entities.ISupplierBuyingDetails huxleyBuyingDetails,
            SupplierBuyingDetails apiBuyingDetails)
        {
            if (apiBuyingDetails == null)
            {
                return;
            }
            var taxCodeLookup = new TaxCodeLookup(companyFile);

            if (apiBuyingDetails.TaxCode == null)
            {
                huxleyBuyingDetails.TaxCodeId = taxCodeLookup.GetDefaultTaxCodeId();
            }
            else
            {
                // The selector names the property the UID was read from, alongside the UID value
                // itself.
                var taxCode = taxCodeLookup.GetTaxCode(apiBuyingDetails.TaxCode.UID, (SupplierBuyingDetails b) => b.TaxCode.UID);
                huxleyBuyingDetails.TaxCodeId = taxCode.Id;
            }

            if (apiBuyingDetails.FreightTaxCode == null)
            {
                huxleyBuyingDetails.FreightTaxCodeId = taxCodeLookup.GetDefaultTaxCodeId();
            }
            else
            {
                var taxCode = taxCodeLookup.GetTaxCode(apiBuyingDetails.FreightTaxCode.UID, (SupplierBuyingDetails b) => b.FreightTaxCode.UID);
                huxleyBuyingDetails.FreightTaxCodeId = taxCode.Id;
            }

            huxleyBuyingDetails.TaxablePaymentsReporting = apiBuyingDetails.IsReportable;

            // ABN and branch are only written for Australian files; elsewhere they keep their
            // existing values.
            if (companyFile.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia)
            {
                huxleyBuyingDetails.ABN.Number = this.FormatABNIfSentCollapsed(apiBuyingDetails.ABN);
                huxleyBuyingDetails.ABN.Branch = apiBuyingDetails.ABNBranch;
            }
            huxleyBuyingDetails.UseSupplierTaxCode = apiBuyingDetails.UseSupplierTaxCode;
            huxleyBuyingDetails.Memo = apiBuyingDetails.PaymentMemo;
            huxleyBuyingDetails.PurchaseLayout = apiBuyingDetails.PurchaseLayout;
            huxleyBuyingDetails.BillingRate.Value = apiBuyingDetails.SupplierBillingRate;
            huxleyBuyingDetails.PrintedForm = apiBuyingDetails.PrintedForm;
            huxleyBuyingDetails.TaxIdNumber = apiBuyingDetails.TaxIdNumber;
            // A null delivery becomes None. The value then crosses between two enum types by a
            // numeric cast, so their underlying values must line up.
            huxleyBuyingDetails.PurchaseDelivery = (VALNEVIK.Huxley.API.Enums.DocumentAction)(apiBuyingDetails.PurchaseOrderDelivery ?? VALNEVIK.AccountRight.API.Version2.Contracts.DocumentAction.None);
            huxleyBuyingDetails.CostPerHour.Value = apiBuyingDetails.CostPerHour;

            // A null ExpenseAccount leaves the existing account id unchanged; it does not clear
            // it.
            if (apiBuyingDetails.ExpenseAccount != null)
            {
                huxleyBuyingDetails.ExpenseAccountId = CommandContext.SurrogateKeyHelper.GetAccountId(companyFile, apiBuyingDetails.ExpenseAccount.UID);
            }

            if (apiBuyingDetails.Credit != null)
            {
                huxleyBuyingDetails.CreditLimit.Value = apiBuyingDetails.Credit.Limit;
            }

            // Three cases: null leaves the id unchanged, empty or whitespace clears it to null,
            // and any other text is resolved by name through the surrogate key helper.
            if (apiBuyingDetails.ShippingMethod != null)
            {
                huxleyBuyingDetails.ShippingMethodId = string.IsNullOrWhiteSpace(apiBuyingDetails.ShippingMethod)
                    ? (int?)null
                    : CommandContext.SurrogateKeyHelper.GetShippingMethodId(companyFile, apiBuyingDetails.ShippingMethod, true);
            }

            // Same three-way handling as ShippingMethod: null keeps the id, blank clears it, and
            // other text is looked up.
            if (apiBuyingDetails.PurchaseComment != null)
            {
                huxleyBuyingDetails.PurchaseCommentId = string.IsNullOrWhiteSpace(apiBuyingDetails.PurchaseComment)
                    ? (int?)null
                    : CommandContext.SurrogateKeyHelper.GetCommentId(companyFile, apiBuyingDetails.PurchaseComment, true);
            }

            // With no Terms, the volume discount and all credit terms keep their existing values.
            if (apiBuyingDetails.Terms != null)
            {
                huxleyBuyingDetails.VolumeDiscountRate = (decimal)apiBuyingDetails.Terms.VolumeDiscount;
                huxleyBuyingDetails.CreditTerms.PaymentType = apiBuyingDetails.Terms.PaymentIsDue;
                huxleyBuyingDetails.CreditTerms.NumberOfDaysForDiscount = apiBuyingDetails.Terms.DiscountDate;
                huxleyBuyingDetails.CreditTerms.NumberOfDaysForBalanceDue = apiBuyingDetails.Terms.BalanceDueDate;
                huxleyBuyingDetails.CreditTerms.DiscountForEarlyPayment = apiBuyingDetails.Terms.DiscountForEarlyPayment;
            }
        }

        /// <summary>
        /// Only an 11-character string is reformatted; null, empty or any other length, including
        /// an already spaced 14-character ABN, is returned unchanged. Spaces are inserted from the
        /// right so the earlier positions are not shifted. For example, 12345678901 becomes
        /// 12345678 901, then 12345 678 901, then 12 345 678 901.
        /// </summary>
        private string FormatABNIfSentCollapsed(string abn)
        {
            if (string.IsNullOrEmpty(abn) || abn.Length != 11)
            {
                return abn;
            }

            return abn.Insert(8, " ").Insert(5, " ").Insert(2, " ");
        }

        /// <summary>
        /// Reads back the UID that MapApiEntityToHuxleyAggregate stamped onto the aggregate.
        /// </summary>
        protected override Guid? GetUidFromAggregate(VALNEVIK.Huxley.API.Entities.ICard huxleyAggregate)
        {
            return ((VALNEVIK.Huxley.Services.API.Entities.ISAPICard)huxleyAggregate).UID;
        }

        /// <summary>
        /// The caller's context and newItemFactory are ignored; the base always gets a new
        /// OperationContext and a factory that asks the card service for a new supplier.
        /// </summary>
        protected override Guid InsertInternal(VALNEVIK.AccountRight.API.Adapter.Common.ApiCompanyFile accountRightCompanyFile, VALNEVIK.AccountRight.API.Version2.Contracts.Supplier apiEntity, OperationContext context,
            Func<VALNEVIK.Huxley.API.Services.Entities.ICardService, VALNEVIK.Huxley.API.Entities.ICard> newItemFactory = null, params object[] args)
        {
            return base.InsertInternal(accountRightCompanyFile, apiEntity, new OperationContext(), a => a.GetNewSupplier(), args);
        }

        /// <summary>
        /// Same substitution as the other overload; only the surrogate-key function is passed
        /// through as given.
        /// </summary>
        protected override VALNEVIK.AccountRight.API.Version2.Contracts.Supplier InsertInternal(VALNEVIK.AccountRight.API.Core.Interfaces.IApiCompanyFile companyFile, VALNEVIK.AccountRight.API.Adapter.Common.ApiCompanyFile accountRightCompanyFile, VALNEVIK.AccountRight.API.Version2.Contracts.Supplier apiEntity, OperationContext context,
            Func<VALNEVIK.AccountRight.API.Core.Interfaces.IApiCompanyFile, string, VALNEVIK.AccountRight.API.Version2.Contracts.Supplier> getEntityFromSurrogateKeyFunc, Func<ICardService, VALNEVIK.Huxley.API.Entities.ICard> newItemFactory = null, params object[] args)
        {
            return base.InsertInternal(companyFile, accountRightCompanyFile, apiEntity, new OperationContext(), getEntityFromSurrogateKeyFunc, a => a.GetNewSupplier(), args);
        }
    }
}
