/*
 * Turns the company preferences record into the API's CompanyPreferences contract.
 * GetApiEntityQuery builds a query that fetches the preference columns, and related price level,
 * tax code and send-email profile rows along prefetch paths. MapHuxleyLLBLEntityToApiEntity then
 * reads those values from the fetched entity, together with the ApiCompanyFile passed in, and
 * nests them into the contract's sections. The two steps share a fixed list of fields: any field
 * the mapper reads must also be named in the query's Include list or prefetch paths.
 * GetEntityIdentifier and GetSelectedItemPredicate return constant values, so no result is keyed
 * by id.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Binds the shared query-helper base to CompanyPreferenceEntity as the source type and
    /// CompanyPreferences as the API result type. The overrides below supply the query, the mapping
    /// and the identity hooks for that pair.
    /// </summary>
    public class CompanyPreferencesRepositoryQueryHelper : QueryHelperBase2<CompanyPreferenceEntity, CompanyPreferences>
    {
        /// <summary>
        /// Hands the request log writer to the base constructor. This class keeps no state of its
        /// own, so one instance gives the same query and mapping on every call.
        /// </summary>
        public CompanyPreferencesRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Supplies the value the mapper writes to UID. It ignores the entity's fields, so every
        /// mapped CompanyPreferences gets the same identifier.
        /// </summary>
        protected override Guid GetEntityIdentifier(CompanyPreferenceEntity huxleyEntity)
        {
            // Returns the same fixed Guid whatever entity is passed, so callers cannot use UID to
            // tell preference records apart.
            return Guid.Empty;
        }

        /// <summary>
        /// Delegate that builds the whole contract from one fetched entity and the company file. A
        /// field left out of GetApiEntityQuery's Include list would not be fetched, and this
        /// mapping would read it at its default, so change both together.
        /// </summary>
        public override Func<CompanyPreferenceEntity, ApiCompanyFile, CompanyPreferences> MapHuxleyLLBLEntityToApiEntity
        {
            // Each get returns a new lambda. The lambda holds no captured state apart from this
            // helper, which it uses for the GetEntityIdentifier call.
            get
            {
                return (huxleyEntity, apiCompanyFile) => new CompanyPreferences
                {
                    System = new CompanySystemPreferences
                    {
                        CategoryTracking = !huxleyEntity.TrackCategories
                            ? CategoryTracking.None
                            : huxleyEntity.RequireCategory == PreferencesUseCategoryTrackingAction.AllTransactionsMustHaveACategory.GetHashCode()
                                ? CategoryTracking.RequiredForAllTransactions
                                : CategoryTracking.Optional,
                        LockPeriodPriorTo = huxleyEntity.LockPeriods ? huxleyEntity.LockDate : null,
                        TransactionsCannotBeChangedMustBeReversed = !huxleyEntity.ChangeableTransactions,
                        UseAlphaAccountIdentifier = huxleyEntity.UseAlphaAccountIdentifier
                    },
                    ReportsAndForms = new CompanyReportsAndFormsPreferences
                    {
                        ReportTaxablePayments = huxleyEntity.TaxablePaymentsReporting ?? false,
                        EmailDefaults = new CompanyReportsAndFormsEmailDefaults
                        {
                            CompanySendEmailProfile = new CompanySendEmailProfile
                            {
                                OnlineEmailingEnabled = huxleyEntity.IsOnlineEmail,
                                FromName = huxleyEntity.CompanySendEmailProfile.Maybe(profile => profile.FromName, (string)null),
                                ReplyToEmail = huxleyEntity.CompanySendEmailProfile.Maybe(profile => profile.ReplyToEmail, (string)null)
                            },
                            Sales = new EmailDefaultsSales
                            {
                                Invoice = new EmailDefaultsTemplate
                                {
                                    Subject = huxleyEntity.DefaultSaleInvoiceEmailSubject,
                                    Message = huxleyEntity.DefaultSaleInvoiceEmailBody,
                                    IncludeNumberInSubject = huxleyEntity.IncludeInvoiceNumberInEmail
                                },
                                Order = new EmailDefaultsTemplate
                                {
                                    Subject = huxleyEntity.DefaultSaleOrderEmailSubject,
                                    Message = huxleyEntity.DefaultSaleOrderEmailBody,
                                    IncludeNumberInSubject = huxleyEntity.IncludeInvoiceOrderNumberInEmail
                                },
                                Quote = new EmailDefaultsTemplate
                                {
                                    Subject = huxleyEntity.DefaultSaleQuoteEmailSubject,
                                    Message = huxleyEntity.DefaultSaleQuoteEmailBody,
                                    IncludeNumberInSubject = huxleyEntity.IncludeInvoiceQuoteNumberInEmail
                                }
                            },
                            Purchases = new EmailDefaultsPurchases
                            {
                                Bill = new EmailDefaultsTemplate
                                {
                                    Subject = huxleyEntity.DefaultPurchaseInvoiceEmailSubject,
                                    Message = huxleyEntity.DefaultPurchaseInvoiceEmailBody,
                                    IncludeNumberInSubject = huxleyEntity.IncludePurchaseNumberInEmail
                                },
                                Order = new EmailDefaultsTemplate
                                {
                                    Subject = huxleyEntity.DefaultPurchaseOrderEmailSubject,
                                    Message = huxleyEntity.DefaultPurchaseOrderEmailBody,
                                    IncludeNumberInSubject = huxleyEntity.IncludePurchaseOrderNumberInEmail
                                },
                                Quote = new EmailDefaultsTemplate
                                {
                                    Subject = huxleyEntity.DefaultPurchaseQuoteEmailSubject,
                                    Message = huxleyEntity.DefaultPurchaseQuoteEmailBody,
                                    IncludeNumberInSubject = huxleyEntity.IncludePurchaseQuoteNumberInEmail
                                }
                            },
                            PaySlips = new EmailDefaultsTemplateBase
                            {
                                Subject = huxleyEntity.DefaultPaySlipEmailSubject,
                                Message = huxleyEntity.DefaultPaySlipEmailBody
                            },
                            PaymentSummaries = new EmailDefaultsPaymentSummaries
                            {
                                New = new EmailDefaultsTemplateBase
                                {
                                    Subject = huxleyEntity.DefaultNewPaySummaryEmailSubject,
                                    Message = huxleyEntity.DefaultNewPaySummaryEmailBody
                                },
                                Amendment = new EmailDefaultsTemplateBase
                                {
                                    Subject = huxleyEntity.DefaultAmendmentPaySummaryEmailSubject,
                                    Message = huxleyEntity.DefaultAmendmentPaySummaryEmailBody
                                }
                            }
                        }
                    },
                    Banking = new CompanyBankingPreferences
                    {
                        PreferToReceiveMoneyIntoUndepositedFunds = huxleyEntity.GroupUndepositedFunds
                    },
                    Sales = new CompanySalesPreferences
                    {
                        Terms = new CompanySalesPreferencesTerms
                        {
                            BalanceDueDate = huxleyEntity.CustomerNumberOfDaysForBalanceDue,
                            DiscountDate = huxleyEntity.CustomerNumberOfDaysForDiscount,
                            DiscountForEarlyPayment = huxleyEntity.CustomerDiscountForEarlyPayment,
                            MonthlyChargeForLatePayment = huxleyEntity.CustomerChargeForLatePayment,
                            PaymentIsDue = (TermsPaymentType)huxleyEntity.CustomerPaymentType,
                            PriceLevel = huxleyEntity.PriceLevel.Maybe(priceLevel => (PriceLevel)priceLevel.LevelIndex, PriceLevel.None),
                            TaxCode = huxleyEntity.TaxCodeUsingDefaultCustomerTaxStatus.Maybe(taxcode => new TaxCodeLink{
                                UID = taxcode.Uid.GetValueOrDefault(),
                                Code = taxcode.Code
                            }, (TaxCodeLink)null),
                            FreightTaxCode = huxleyEntity.TaxCodeUsingDefaultCustomerFreight.Maybe(taxcode => new TaxCodeLink{
                                UID = taxcode.Uid.GetValueOrDefault(),
                                Code = taxcode.Code
                            }, (TaxCodeLink)null),
                            CreditLimit = huxleyEntity.DefaultCreditLimitCustomer,
                            UseCustomerTaxCode = huxleyEntity.CustomerUseCardTaxCode
                        }
                    },
                    Purchases = new CompanyPurchasesPreferences
                    {
                        Terms = new CompanyPurchasesPreferencesTerms
                        {
                            BalanceDueDate = huxleyEntity.SupplierNumberOfDaysForBalanceDue,
                            DiscountDate = huxleyEntity.SupplierNumberOfDaysForDiscount,
                            DiscountForEarlyPayment = huxleyEntity.SupplierDiscountForEarlyPayment,
                            PaymentIsDue = (TermsPaymentType)huxleyEntity.SupplierPaymentType,
                            TaxCode = huxleyEntity.TaxCodeUsingDefaultSupplierTaxStatus.Maybe(taxcode => new TaxCodeLink{
                                UID = taxcode.Uid.GetValueOrDefault(),
                                Code = taxcode.Code
                            }, (TaxCodeLink)null),
                            FreightTaxCode = huxleyEntity.TaxCodeUsingDefaultSupplierFreight.Maybe(taxcode => new TaxCodeLink{
                                UID = taxcode.Uid.GetValueOrDefault(),
                                Code = taxcode.Code
                            }, (TaxCodeLink)null),
                            CreditLimit = huxleyEntity.DefaultCreditLimitSupplier,
                            UseSupplierTaxCode = huxleyEntity.VendorUseCardTaxCode
                        }
                    },
                    Timesheets = !huxleyEntity.UseTimesheets ? null : new CompanyTimesheetPreferences
                    {
                        UseTimesheetsFor = CompanyPreferenceExtensions.GetTimesheetActionMappedType((PreferencesUseTimesheetsAction)huxleyEntity.UseTimesheetsAction),
                        WeekStartsOn = (DayOfWeek)huxleyEntity.UseTimesheetsWeekStarts
                    },
                    ProductLevel = CompanyFileHelper.GetProductLevel(apiCompanyFile),
                    ProductRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile),
                    UID = GetEntityIdentifier(huxleyEntity),
                    RowVersion = huxleyEntity.ChangeCtr.ToLong()
                };
            } 
        }

        /// <summary>
        /// Builds the fetch for the preference record. It restricts the columns loaded to those the
        /// mapper reads and adds one prefetch path for each related entity that the mapper follows.
        /// </summary>
        public override EntityQuery<CompanyPreferenceEntity> GetApiEntityQuery()
        {
            // Include names each column the mapper uses: category, lock and transaction flags,
            // customer and supplier terms, timesheet settings, the email subject, body and
            // include-number fields, IsOnlineEmail, and ChangeCtr for RowVersion. The price level
            // path loads only LevelIndex, which is the one price level field the mapper casts. The
            // four tax code paths and the send-email profile path name no inclusions; the mapper
            // reads Uid and Code from the tax codes, and FromName and ReplyToEmail from the
            // profile.
            return new QueryFactory().CompanyPreference
                .Include(
                    CompanyPreferenceFields.ChangeCtr,
                    CompanyPreferenceFields.TrackCategories,
                    CompanyPreferenceFields.RequireCategory,
                    CompanyPreferenceFields.LockPeriods,
                    CompanyPreferenceFields.LockDate,
                    CompanyPreferenceFields.UseAlphaAccountIdentifier,
                    CompanyPreferenceFields.ChangeableTransactions,
                    CompanyPreferenceFields.TaxablePaymentsReporting,
                    CompanyPreferenceFields.GroupUndepositedFunds,
                    CompanyPreferenceFields.CustomerNumberOfDaysForBalanceDue,
                    CompanyPreferenceFields.CustomerNumberOfDaysForDiscount,
                    CompanyPreferenceFields.CustomerDiscountForEarlyPayment,
                    CompanyPreferenceFields.CustomerChargeForLatePayment,
                    CompanyPreferenceFields.CustomerPaymentType,
                    CompanyPreferenceFields.DefaultCreditLimitCustomer,
                    CompanyPreferenceFields.CustomerUseCardTaxCode,
                    CompanyPreferenceFields.SupplierNumberOfDaysForBalanceDue,
                    CompanyPreferenceFields.SupplierNumberOfDaysForDiscount,
                    CompanyPreferenceFields.SupplierDiscountForEarlyPayment,
                    CompanyPreferenceFields.SupplierPaymentType,
                    CompanyPreferenceFields.DefaultCreditLimitSupplier,
                    CompanyPreferenceFields.VendorUseCardTaxCode,
                    CompanyPreferenceFields.UseTimesheets,
                    CompanyPreferenceFields.UseTimesheetsAction,
                    CompanyPreferenceFields.UseTimesheetsWeekStarts,
                    /* email preferences fields*/
                    CompanyPreferenceFields.DefaultSaleInvoiceEmailSubject,
                    CompanyPreferenceFields.DefaultSaleInvoiceEmailBody,
                    CompanyPreferenceFields.DefaultSaleOrderEmailSubject,
                    CompanyPreferenceFields.DefaultSaleOrderEmailBody,
                    CompanyPreferenceFields.DefaultSaleQuoteEmailSubject,
                    CompanyPreferenceFields.DefaultSaleQuoteEmailBody,
                    CompanyPreferenceFields.IncludeInvoiceNumberInEmail,
                    CompanyPreferenceFields.IncludeInvoiceOrderNumberInEmail,
                    CompanyPreferenceFields.IncludeInvoiceQuoteNumberInEmail,
                    CompanyPreferenceFields.DefaultPurchaseInvoiceEmailSubject,
                    CompanyPreferenceFields.DefaultPurchaseInvoiceEmailBody,
                    CompanyPreferenceFields.DefaultPurchaseOrderEmailSubject,
                    CompanyPreferenceFields.DefaultPurchaseOrderEmailBody,
                    CompanyPreferenceFields.DefaultPurchaseQuoteEmailSubject,
                    CompanyPreferenceFields.DefaultPurchaseQuoteEmailBody,
                    CompanyPreferenceFields.IncludePurchaseNumberInEmail,
                    CompanyPreferenceFields.IncludePurchaseOrderNumberInEmail,
                    CompanyPreferenceFields.IncludePurchaseQuoteNumberInEmail,
                    CompanyPreferenceFields.DefaultPaySlipEmailSubject,
                    CompanyPreferenceFields.DefaultPaySlipEmailBody,
                    CompanyPreferenceFields.DefaultNewPaySummaryEmailSubject,
                    CompanyPreferenceFields.DefaultNewPaySummaryEmailBody,
                    CompanyPreferenceFields.DefaultAmendmentPaySummaryEmailSubject,
                    CompanyPreferenceFields.DefaultAmendmentPaySummaryEmailBody,
                    CompanyPreferenceFields.IsOnlineEmail
                )
                .WithPath(CompanyPreferenceEntity.PrefetchPathPriceLevel
                    .WithInclusions(PriceLevelFields.LevelIndex))
                .WithPath(CompanyPreferenceEntity.PrefetchPathTaxCodeUsingDefaultCustomerFreight)
                .WithPath(CompanyPreferenceEntity.PrefetchPathTaxCodeUsingDefaultCustomerTaxStatus)
                .WithPath(CompanyPreferenceEntity.PrefetchPathTaxCodeUsingDefaultSupplierFreight)
                .WithPath(CompanyPreferenceEntity.PrefetchPathTaxCodeUsingDefaultSupplierTaxStatus)
                .WithPath(CompanyPreferenceEntity.PrefetchPathCompanySendEmailProfile);
        }

        /// <summary>
        /// Gives the base class the predicate for fetching one item by id. The id argument is never
        /// read here.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id)
        {
            // Returns null for every id, so no filter is built from the id.
            return null;
        }
    }
}
