/*
 * Builds the LLBLGen QuerySpec projections for customers: one maps the selling-detail, term,
 * payment and salesperson columns onto a CustomerDto, and the other reads the unpaid invoices of
 * the filtered customers. Each ToValue<T> call marks a column to read and the type to read it as.
 * QuerySpec turns these lambdas into query columns; they never run as ordinary code. The
 * expression only names fields, so the query it is used in must already contain every table it
 * reads. The invoice query hands its projection to UnpaidEventsQuery, which supplies the source,
 * the joins and the unpaid rule.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.API.Enums;
using TermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class CustomerRepositoryQueryHelperEx
    {
        /// <summary>
        /// The customer's selling details, read from the rows joined in CombinedExpressionRelatedJoins (selling details,
        /// price level, comment, salesperson, shipping method, terms, payment details and method).
        /// </summary>
        private static Expression<Func<CustomerDto>> CustomerExpression()
        {
            // The lambda is returned as an expression tree so QuerySpec can turn each ToValue call
            // into a projected column. The nullable targets (int?, double?, Guid?, bool?) let a
            // customer with no tax code, term or salesperson project nulls instead of needing a
            // value. The nested CardLinkDto is always created, so Salesperson is never null; a
            // customer without a salesperson gets a link whose members are all null. Every
            // salesperson field carries AliasSalesPerson, so it reads that aliased Card row and
            // not any other Card row in the same query.
            return () => new CustomerDto
            {
                AbnNumber = CustomerSellingDetailFields.Abnnumber.ToValue<string>(),
                AbnBranch = CustomerSellingDetailFields.Abnbranch.ToValue<string>(),
                CreditLimit = CustomerSellingDetailFields.CreditLimit.ToValue<decimal>(),
                IsOnHold = CustomerSellingDetailFields.IsOnHold.ToValue<bool>(),
                Memo = CustomerSellingDetailFields.Memo.ToValue<string>(),
                VolumeDiscount = CustomerSellingDetailFields.VolumeDiscount.ToValue<double>(),
                UseCustomerTaxCode = CustomerSellingDetailFields.UseCustomerTaxCode.ToValue<bool>(),
                InvoiceLayoutType = CustomerSellingDetailFields.InvoiceLayoutType.ToValue<int>(),
                InvoiceDeliveryType = CustomerSellingDetailFields.InvoiceDelivery.ToValue<int>(),
                BillingRate = CustomerSellingDetailFields.BillingRate.ToValue<decimal>(),
                PrintedForm = CustomerSellingDetailFields.PrintedForm.ToValue<string>(),
                TaxIdNumber = CustomerSellingDetailFields.TaxIdNumber.ToValue<string>(),
                FreightTaxCodeId = CustomerSellingDetailFields.FreightTaxCodeId.ToValue<int?>(),
                TaxCodeId = CustomerSellingDetailFields.TaxCodeId.ToValue<int?>(),
                PriceLevelName = PriceLevelFields.Name.ToValue<string>(),
                IncomeAccountId = CustomerSellingDetailFields.IncomeAccountId.ToValue<int?>(),
                SaleComment = CommentFields.Description.ToValue<string>(),
                Salesperson = new CardLinkDto
                {
                    UID = CardFields.Uid.SetObjectAlias(AliasSalesPerson).ToValue<Guid?>(),
                    RecordId = CardFields.RecordId.SetObjectAlias(AliasSalesPerson).ToValue<int?>(),
                    Name = CardFields.Name.SetObjectAlias(AliasSalesPerson).ToValue<string>(),
                    Name2 = CardFields.Name2.SetObjectAlias(AliasSalesPerson).ToValue<string>(),
                    Company = CardFields.CompanyName.SetObjectAlias(AliasSalesPerson).ToValue<string>(),
                    IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSalesPerson).ToValue<bool?>(),
                    DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSalesPerson).ToValue<string>()
                },
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                BalanceDueDate = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                DiscountDate = TermFields.NumberOfDaysForDiscount.ToValue<int?>(),
                DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double?>(),
                MonthlyChargeForLatePayment = TermFields.ChargeForLatePayment.ToValue<double?>(),
                PaymentIsDue = TermFields.PaymentType.ToValue<short?>(),
                CardNumber = PaymentDetailFields.CardNumber.ToValue<string>(),
                NameOnCard = PaymentDetailFields.NameOnCard.ToValue<string>(),
                Method = PaymentMethodFields.Description.ToValue<string>(),
                PaymentDetailNotes = PaymentDetailFields.Notes.ToValue<string>()
            };
        }

        /// <summary>
        /// The filtered customers' invoices that still have a balance due.
        /// </summary>
        private DynamicQuery<CustomerInvoiceDto> GetUnpaidCustomerInvoices(IPredicate filterPredicate)
        {
            // Which events count as unpaid, and how BalanceDue is worked out, are left to
            // UnpaidEventsQuery; this method only chooses invoice events and the columns to
            // return. PaymentType is read as the TermsPaymentType value object, because the alias
            // at the top of the file fixes that name to the value-object type. CustomerId and
            // DateOccurred are read as non-nullable values.
            return UnpaidEventsQuery(filterPredicate, BusinessEventOfType.Invoice, () => new CustomerInvoiceDto
            {
                CustomerId = CardFields.RecordId.ToValue<int>(),
                CurrentBalance = BalanceDue.ToValue<decimal?>(),
                PaymentType = TermFields.PaymentType.ToValue<TermsPaymentType?>(),
                NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                DateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>()
            });
        }
    }
}
