/*
 * Two data carriers with no behaviour of their own. CustomerDto adds a customer's selling details,
 * credit terms and bank or card payment details to the contact fields it inherits.
 * CustomerInvoiceDto holds, for one customer, a balance, the payment terms and the date the
 * balance is measured from.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System;
using VALNEVIK.Huxley.API.ValueObjects;
using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerDto : ContactDto
    {
        public string AbnNumber { get; set; }
        public string AbnBranch { get; set; }
        public decimal CreditLimit { get; set; }
        public bool IsOnHold { get; set; }
        public string Memo { get; set; }
        public double VolumeDiscount { get; set; }
        public bool UseCustomerTaxCode { get; set; }
        public int InvoiceLayoutType { get; set; }
        public int InvoiceDeliveryType { get; set; }
        public decimal BillingRate { get; set; }
        public string PrintedForm { get; set; }
        public string TaxIdNumber { get; set; }
        /// <summary>
        /// Tax code ids are nullable, so "no tax code" stays distinct from any real id.
        /// </summary>
        public int? FreightTaxCodeId { get; set; }
        public int? TaxCodeId { get; set; }
        public string PriceLevelName { get; set; }
        public int? IncomeAccountId { get; set; }
        public string SaleComment { get; set; }
        public CardLinkDto Salesperson { get; set; }
        public string ShippingMethod { get; set; }

        /// <summary>
        /// The credit-term values are nullable, so a term that is absent can be told apart from one
        /// set to zero.
        /// </summary>
        public int? BalanceDueDate { get; set; }
        public int? DiscountDate { get; set; }
        public double? DiscountForEarlyPayment { get; set; }
        public double? MonthlyChargeForLatePayment { get; set; }
        public short? PaymentIsDue { get; set; }

        /// <summary>
        /// Bank and card payment details are plain strings, and no format check is made on them
        /// here.
        /// </summary>
        public string BSBNumber { get; set; }
        public string BankAccountName { get; set; }
        public string BankAccountNumber { get; set; }
        public string CardNumber { get; set; }
        public string Method { get; set; }
        public string NameOnCard { get; set; }
        public string PaymentDetailNotes { get; set; }
    }

    /// <summary>
    /// Internal, so it is visible only inside this assembly. CustomerId and DateOccurred are its
    /// only non-nullable values.
    /// </summary>
    internal class CustomerInvoiceDto
    {
        public int CustomerId { get; set; }
        public decimal? CurrentBalance { get; set; }
        public TermsPaymentType? PaymentType { get; set; }
        public int? NumberOfDaysForBalanceDue { get; set; }
        public DateTime DateOccurred { get; set; }
    }
}
