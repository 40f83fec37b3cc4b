/*
 * Supplies LLBLGen QuerySpec projections for supplier reads. SupplierExpression returns an
 * expression tree that copies columns from several related tables into a SupplierDto, with nested
 * terms, payment-detail and refund objects. GetUnpaidSupplierPurchases hands its caller's filter,
 * the bill event type and a small projection to UnpaidEventsQuery. That projection gives one row
 * per unpaid bill, with the bill's supplier, balance, terms and date. Both projections only name
 * columns, so the query they are used in has to join every table they read from.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.API.Enums;
using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class SupplierRepositoryQueryHelperEx
    {
        /// <summary>
        /// The supplier's buying details, terms and payment details, read from the rows joined in
        /// CombinedExpressionRelatedJoins; the bank's statement details are its Detail1 (text), Detail2 (code) and
        /// Detail3 (reference), as the company's own bank details are read.
        /// </summary>
        private static Expression<Func<SupplierDto>> SupplierExpression()
        {
            // The lambda is never run as code: each ToValue call names a column and the target
            // type its value is read as. Nullable targets such as ExpenseAccountId, CostPerHour or
            // the two record ids can hold null when their column is null. Non-nullable ones such
            // as CreditLimit, PurchaseLayout or the Terms day counts always get a value of their
            // type. VolumeDiscount is read from the buying details but placed in Terms. Refund
            // groups the card, notes and payment-method description under the payment details.
            return () => new SupplierDto
            {
                ABN = SupplierBuyingDetailFields.Abnnumber.ToValue<string>(),
                ABNBranch = SupplierBuyingDetailFields.Abnbranch.ToValue<string>(),
                CostPerHour = SupplierBuyingDetailFields.CostPerHour.ToValue<decimal?>(),
                CreditLimit = SupplierBuyingDetailFields.CreditLimit.ToValue<decimal>(),
                ExpenseAccountId = SupplierBuyingDetailFields.ExpenseAccountId.ToValue<int?>(),
                FreightTaxCodeId = SupplierBuyingDetailFields.FreightTaxCodeId.ToValue<int?>(),
                IsReportable = SupplierBuyingDetailFields.IsReportable.ToValue<bool?>(),
                PaymentMemo = SupplierBuyingDetailFields.PaymentMemo.ToValue<string>(),
                PrintedForm = SupplierBuyingDetailFields.PrintedForm.ToValue<string>(),
                PurchaseComment = CommentFields.Description.ToValue<string>(),
                PurchaseLayout = SupplierBuyingDetailFields.PurchaseLayoutType.ToValue<int>(),
                PurchaseOrderDelivery = SupplierBuyingDetailFields.PurchaseDelivery.ToValue<int>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                SupplierBillingRate = SupplierBuyingDetailFields.BillingRate.ToValue<decimal>(),
                TaxCodeId = SupplierBuyingDetailFields.TaxCodeId.ToValue<int?>(),
                TaxIdNumber = SupplierBuyingDetailFields.TaxIdNumber.ToValue<string>(),
                UseSupplierTaxCode = SupplierBuyingDetailFields.UseSupplierTaxCode.ToValue<bool>(),
                Terms = new SupplierTermsDto
                {
                    BalanceDueDate = TermFields.NumberOfDaysForBalanceDue.ToValue<int>(),
                    DiscountDate = TermFields.NumberOfDaysForDiscount.ToValue<int>(),
                    DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double>(),
                    PaymentIsDue = TermFields.PaymentType.ToValue<short>(),
                    VolumeDiscount = SupplierBuyingDetailFields.VolumeDiscount.ToValue<double?>()
                },
                PaymentDetails = new SupplierPaymentDetailsDto
                {
                    SupplierPaymentDetailsId = SupplierPaymentDetailFields.RecordId.ToValue<int?>(),
                    BSBNumber = BankingDetailFields.BankNumber.ToValue<string>(),
                    BankAccountName = BankingDetailFields.AccountName.ToValue<string>(),
                    BankAccountNumber = BankingDetailFields.AccountNumber.ToValue<string>(),
                    StatementText = BankingDetailFields.Detail1.ToValue<string>(),
                    StatementCode = BankingDetailFields.Detail2.ToValue<string>(),
                    StatementReference = BankingDetailFields.Detail3.ToValue<string>(),
                    Refund = new SupplierRefundDetailsDto
                    {
                        PaymentDetailsId = PaymentDetailFields.RecordId.ToValue<int?>(),
                        CardNumber = PaymentDetailFields.CardNumber.ToValue<string>(),
                        NameOnCard = PaymentDetailFields.NameOnCard.ToValue<string>(),
                        Notes = PaymentDetailFields.Notes.ToValue<string>(),
                        PaymentMethod = PaymentMethodFields.Description.ToValue<string>()
                    }
                }
            };
        }

        /// <summary>
        /// The filtered suppliers' bills that still have a balance due.
        /// </summary>
        private DynamicQuery<SupplierPurchaseDto> GetUnpaidSupplierPurchases(IPredicate filterPredicate)
        {
            // Each bill carries its supplier's record id, its BalanceDue as a nullable decimal and
            // the date it occurred. It also carries the terms' payment type and balance-due day
            // count, both nullable, so a bill whose terms columns are null still yields a row.
            return UnpaidEventsQuery(filterPredicate, BusinessEventOfType.Purchase_Bill, () => new SupplierPurchaseDto
            {
                SupplierId = CardFields.RecordId.ToValue<int>(),
                CurrentBalance = BalanceDue.ToValue<decimal?>(),
                PaymentType = TermFields.PaymentType.ToValue<TermsPaymentType?>(),
                NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                DateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>()
            });
        }
    }
}
