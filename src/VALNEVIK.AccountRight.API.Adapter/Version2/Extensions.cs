/*
 * Static extension helpers that translate between the Huxley entity and query-DTO layer and the
 * Version2 API contract types. Most members are enum mappings in both directions, with a fixed
 * fallback or exception for unlisted values. Link builders turn nullable DTO references into
 * contract links, returning null when the DTO or its identifier is absent. The layout detectors
 * for bills, invoices and purchase orders use a stored layout value when one exists, and otherwise
 * infer the layout from the document's lines. The general journal helpers build a journal header
 * from one DTO row and a line from each row; AddLine appends by replacing the Lines list. The
 * remaining members are small utilities for memoizing, formatting addresses and names, and
 * rounding foreign amounts into local currency.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using AllocationType = VALNEVIK.AccountRight.API.Version2.Contracts.AllocationType;
using ContactType = VALNEVIK.AccountRight.API.Version2.Contracts.ContactType;
using InvoiceLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceLayoutType;
using DocumentAction = VALNEVIK.AccountRight.API.Version2.Contracts.DocumentAction;
using PurchaseOrderStatus = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseOrderStatus;
using PurchaseLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    using TaxCodeType = VALNEVIK.AccountRight.API.Version2.Contracts.TaxCodeType;
    /// <summary>
    /// Internal, so these extensions are visible only inside the adapter assembly. The class holds
    /// no state; only the delegates returned by Memoize keep their own captured cache.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// The compliance region and the account number both come from the company file, so the
        /// same entity can produce different account numbers in different regions. BSBNumber is
        /// taken from BankNumber, and the three statement fields map in order from Detail1, Detail2
        /// and Detail3. For a region other than Australia or New Zealand, GetBankAccountNumber
        /// throws NotImplementedException and no object is returned.
        /// </summary>
        public static BankingDetails GetNewBankingDetails(this AccountBankDetailEntity abde, ApiCompanyFile accountRightCompanyFile)
        {
            return new BankingDetails
            {
                ComplianceRegion = accountRightCompanyFile.GetComplianceRegion(),
                BSBNumber = abde.BankingDetail.BankNumber,
                BankCode = abde.BankCode,
                CompanyTradingName = abde.CompanyTradingName,
                CreateBankFiles = abde.CreateBankFile,
                DirectEntryUserId = abde.DirectEntryUserId,
                IncludeSelfBalancingTransaction = abde.IncludeSelfBalancingTransaction,
                BankAccountName = abde.BankingDetail.AccountName,
                BankAccountNumber = GetBankAccountNumber(accountRightCompanyFile, abde),
                StatementParticulars = abde.BankingDetail.Detail1,
                StatementCode = abde.BankingDetail.Detail2,
                StatementReference = abde.BankingDetail.Detail3
            };
        }

        /// <summary>
        /// Dispatches on the company file's product-profile compliance region rather than on
        /// anything in the entity itself. Any region not listed throws NotImplementedException.
        /// </summary>
        private static string GetBankAccountNumber(ApiCompanyFile accountRightCompanyFile, AccountBankDetailEntity abde)
        {
            switch (accountRightCompanyFile.CompanyFile.ProductProfile.ComplianceRegion)
            {
                case Huxley.API.Configuration.ComplianceRegion.Australia:
                    return abde.ToBankAccountNumberAU();
                case Huxley.API.Configuration.ComplianceRegion.NewZealand:
                    return abde.ToBankAccountNumberNZ();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Resolves a bill layout for a business event in priority order. First, an explicit event
        /// property named "Layout". Then, a header line anywhere in the lines. Finally, the first
        /// content line, with Service as the fallback when nothing decides.
        /// </summary>
        public static BillLayoutType GetBillLayoutType(this BusinessEventEntity huxleyEntity)
        {
            var layout = huxleyEntity.EventProperties.FirstOrDefault(eventProp => eventProp.Name == "Layout");

            if (layout != null)
            {
                // A property whose ValueInt is null yields 0, which is cast to the BillLayoutType
                // whose numeric value is 0. The line inference below is not consulted once a
                // Layout property exists.
                return (BillLayoutType)layout.ValueInt.GetValueOrDefault();
            }

            var eventLines = huxleyEntity.BusinessEventLinesUsingParent;
            if (eventLines == null)
            {
                // With no line collection at all there is nothing to infer from, so Service is
                // returned.
                return BillLayoutType.Service;
            }
            // A single header line anywhere makes the bill Itemised, whatever its position. For
            // example, lines [BasicSale, Header] give Itemised, not Service.
            if (eventLines.Any(x => x.Type == (int)BusinessEventLineTypes.Header))
            {
                return BillLayoutType.Itemised;
            }

            // Only the first line that is not a footer, subtotal or attachment counts. For
            // example, [Footer, ProfessionalService, BasicSale] picks ProfessionalService, which
            // gives Professional.
            var eventLine = eventLines.FirstOrDefault(l =>
                l.Type != (int) BusinessEventLineTypes.Footer &&
                l.Type != (int) BusinessEventLineTypes.Subtotal &&
                l.Type != (int) BusinessEventLineTypes.Attachment);
            // Reached when the collection is empty or holds only footer, subtotal or attachment
            // lines.
            if (eventLine == null)
            {
                return BillLayoutType.Service;
            }

            return ConvertToBillLayoutType((BusinessEventLineTypes) eventLine.Type);
        }

        /// <summary>
        /// Maps a single business event line type to a bill layout. PaymentWriteOff maps to
        /// PreConversion, and any type not listed falls back to Service rather than throwing.
        /// </summary>
        public static BillLayoutType ConvertToBillLayoutType(this BusinessEventLineTypes lineType)
        {
            switch (lineType)
            {
                case BusinessEventLineTypes.Header:
                    return BillLayoutType.Itemised;
                case  BusinessEventLineTypes.SaleAssistantTime:
                    return BillLayoutType.Miscellaneous;
                case BusinessEventLineTypes.ProfessionalService:
                    return BillLayoutType.Professional;
                case  BusinessEventLineTypes.BasicSale:
                    return BillLayoutType.Service;
                case BusinessEventLineTypes.PaymentWriteOff:
                    return BillLayoutType.PreConversion;
                default:
                    return BillLayoutType.Service;
            }
        }

        /// <summary>
        /// This is the purchase order line counterpart: Quote lines mean Itemised, and every
        /// unlisted type, including header, footer and subtotal, falls back to Service.
        /// </summary>
        public static BillLayoutType ConvertToBillLayoutType(this PurchaseOrderLineTypes lineType)
        {
            switch (lineType)
            {
                case PurchaseOrderLineTypes.Quote:
                    return BillLayoutType.Itemised;
                case PurchaseOrderLineTypes.PurchaseAssistanceTimeExpense:
                    return BillLayoutType.Miscellaneous;
                case PurchaseOrderLineTypes.RateBasedService:
                    return BillLayoutType.Professional;
                case PurchaseOrderLineTypes.Basic:
                    return BillLayoutType.Service;
                default:
                    return BillLayoutType.Service;
            }
        }
        
        /// <summary>
        /// This overload works from query DTOs instead of an entity. A stored LayoutValue wins;
        /// otherwise any Item line means Itemised; otherwise the first content line decides.
        /// </summary>
        public static BillLayoutType GetBillLayoutType(this BillQueryDto invoice, List<BillLineQueryDto> invoiceLines)
        {
            if (invoice.LayoutValue != null)
            {
                return (BillLayoutType) invoice.LayoutValue;
            }

            // A null line list skips the Item scan, and the null-conditional call below then
            // yields a null line.
            if (invoiceLines != null)
            {
                if (invoiceLines.Any(x => x.Type == (int) HuxleyBillLineType.Item))
                {
                    return BillLayoutType.Itemised;
                }
            }

            // Header, footer and subtotal lines are skipped, so [Header, Professional] resolves on
            // the Professional line.
            var invoiceLine = invoiceLines?.FirstOrDefault(line =>
                line.Type !=  (int) HuxleyBillLineType.Header &&
                line.Type != (int) HuxleyBillLineType.Footer &&
                line.Type != (int) HuxleyBillLineType.Subtotal);

            // LayoutValue is always null here, because a non-null value returned earlier. So this
            // yields the BillLayoutType with numeric value 0, not an explicit Service as the
            // entity overload returns.
            if (invoiceLine == null)
            {
                return (BillLayoutType) invoice.LayoutValue.GetValueOrDefault();
            }

            // Item cannot reach this switch, since any Item line already returned Itemised.
            // Unlisted line types fall back to Service.
            switch ((HuxleyBillLineType) invoiceLine.Type)
            {
                case HuxleyBillLineType.Miscellaneous:
                    return BillLayoutType.Miscellaneous;
                case HuxleyBillLineType.Professional:
                    return BillLayoutType.Professional;
                case HuxleyBillLineType.Service:
                    return BillLayoutType.Service;
                case HuxleyBillLineType.PreConversion:
                    return BillLayoutType.PreConversion;
                default:
                    return BillLayoutType.Service;
            }
        }

        /// <summary>
        /// A null card gives an empty string. An individual gives "Name2 Name" with a single space,
        /// for example Name2 "X" and Name "Y" give "X Y". Any other card gives CompanyName.
        /// </summary>
        public static string GetCardName(this CardEntity card)
        {
            if (card == null)
            {
                return string.Empty;
            }

            return card.IsIndividual ? $"{card.Name2} {card.Name}" : card.CompanyName;
        }

        /// <summary>
        /// Same null and company handling as GetCardName, but an individual is surname-first with a
        /// comma: Name "Y", Name2 "X" give "Y, X". Nothing is trimmed, so an empty Name2 leaves a
        /// trailing ", ".
        /// </summary>
        public static string GetCardFullname(this CardEntity card)
        {
            if (card == null)
            {
                return string.Empty;
            }

            return card.IsIndividual ? $"{card.Name}, {card.Name2}" : card.CompanyName;
        }

        /// <summary>
        /// Unlisted card types return 0 cast to ContactType instead of throwing, so callers receive
        /// the contact type with value 0.
        /// </summary>
        public static ContactType GetContactType(this CardType huxleyCardType)
        {
            switch (huxleyCardType)
            {
                case CardType.Supplier:
                    return ContactType.Supplier;
                case CardType.Customer:
                    return ContactType.Customer;
                case CardType.Employee:
                    return ContactType.Employee;
                case CardType.Other:
                    return ContactType.Other;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// This is the reverse of GetContactType, with the same fallback of 0 for unlisted contact
        /// types.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantCaseLabel")]
        public static CardType GetCardType(this ContactType contactType)
        {
            switch (contactType)
            {
                case ContactType.Supplier:
                    return CardType.Supplier;
                case ContactType.Customer:
                    return CardType.Customer;
                case ContactType.Employee:
                    return CardType.Employee;
                case ContactType.Other:
                    return CardType.Other;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The card must not be null: GetCardName tolerates null, but the Uid read does not. A card
        /// without a Uid produces Guid.Empty.
        /// </summary>
        public static SupplierLink GetSupplierLink(this CardEntity card)
        {
            return new SupplierLink
            {
                Name = card.GetCardName(),
                UID = card.Uid.GetValueOrDefault()
            };
        }

        /// <summary>
        /// Builds the shared card-link fields through ConvertToCardLink and then adds the contact
        /// type. Type is set only when the DTO carries a CardType; otherwise it keeps its default.
        /// </summary>
        public static ContactLink ConvertToContactLink(this CardLinkDto cardLink)
        {
            var cardLinkResult = cardLink.ConvertToCardLink<ContactLink>();

            if (cardLinkResult != null)
            {
                if (cardLink.CardType != null)
                {
                    cardLinkResult.Type = GetContactType(cardLink.CardType.Value);
                }
            }

            return cardLinkResult;
        }

        /// <summary>
        /// Works for any CardLink subtype with a parameterless constructor, which is how
        /// ConvertToContactLink reuses it. Returns null for a null DTO or a missing UID. RecordId
        /// defaults to 0. A null IsIndividual is treated as a company, so Name becomes Company.
        /// </summary>
        public static T ConvertToCardLink<T>(this CardLinkDto cardLink) where T : CardLink, new()
        {
            if (cardLink == null || !cardLink.UID.HasValue)
            {
                return null;
            }

            var link = new T
            {
                RecordId = cardLink.RecordId.GetValueOrDefault(),
                UID = cardLink.UID.GetValueOrDefault(),
                Name = cardLink.IsIndividual.GetValueOrDefault()
                           ? $"{cardLink.Name2} {cardLink.Name}"
                           : cardLink.Company,
                DisplayID = cardLink.DisplayID
            };

            return link;
        }

        /// <summary>
        /// Returns null when the DTO or its UID is missing, so callers can assign the result
        /// directly to an optional job reference.
        /// </summary>
        public static JobLink ConvertToJobLink(this JobLinkDto jobLink)
        {
            if (jobLink == null || !jobLink.UID.HasValue)
            {
                return null;
            }

            return new JobLink
            {
                UID = jobLink.UID.GetValueOrDefault(),
                Name = jobLink.Name,
                Number = jobLink.Number
            };
        }

        /// <summary>
        /// Unlike the other link builders, this one checks only the DTO for null; its UID is copied
        /// as it stands.
        /// </summary>
        public static ActivityLink ConvertToActivityLink(this ActivityLinkDto activityLink)
        {
            if (activityLink == null)
            {
                return null;
            }

            return new ActivityLink
            {
                UID = activityLink.UID,
                Name = activityLink.Name
            };
        }

        /// <summary>
        /// Not an extension method, since it takes loose values. Both the UID and the category type
        /// must be present, or the result is null. The name may be null, and the type goes through
        /// GetPayrollCategoryType.
        /// </summary>
        public static PayrollCategoryLink ConvertToPayrollCategoryLink(Guid? payrollCategoryUID, string payrollCategoryName, Huxley.API.Entities.PayrollAU.PayrollCategoryType? payrollCategoryType)
        {
            if (!payrollCategoryUID.HasValue || !payrollCategoryType.HasValue)
            {
                return null;
            }

            return new PayrollCategoryLink
            {
                UID = payrollCategoryUID.GetValueOrDefault(),
                Name = payrollCategoryName,
                Type = payrollCategoryType.GetValueOrDefault().GetPayrollCategoryType()
            };
        }

        /// <summary>
        /// Returns null when the DTO or its UID is absent; otherwise it copies the name and
        /// identifier unchanged.
        /// </summary>
        public static LocationLink ConvertToLocationLink(this LocationLinkDto itemLink)
        {
            if (itemLink == null || !itemLink.UID.HasValue)
            {
                return null;
            }

            return new LocationLink
            {
                UID = itemLink.UID.GetValueOrDefault(),
                Name = itemLink.Name,
                Identifier = itemLink.Identifier
            };
        }
        

        /// <summary>
        /// Returns null when the DTO or its UID is absent; the item number and name are copied
        /// unchanged.
        /// </summary>
        public static ItemLink ConvertToItemLink(this ItemLinkDto itemLink)
        {
            if (itemLink == null || !itemLink.UID.HasValue)
            {
                return null;
            }

            return new ItemLink
            {
                UID = itemLink.UID.GetValueOrDefault(),
                Name = itemLink.Name,
                Number = itemLink.Number
            };
        }

        /// <summary>
        /// Reads the DTO's Uid property, which is spelt differently from the UID used by the other
        /// link DTOs. Returns null when the DTO or that value is missing.
        /// </summary>
        public static CategoryLink ConvertToCategoryLink(this CategoryLinkQueryDto linkQueryDto)
        {
            if (linkQueryDto == null || !linkQueryDto.Uid.HasValue)
            {
                return null;
            }

            return new CategoryLink
            { 
                DisplayID = linkQueryDto.DisplayID,
                UID = linkQueryDto.Uid.Value,
                Name = linkQueryDto.Name
            };
        }

        /// <summary>
        /// Any allocation type not listed leaves the initial value in place, so it maps to None
        /// rather than throwing.
        /// </summary>
        public static AllocationType MapToApiAllocationType(this Huxley.API.Entities.AllocationType allocationType)
        {
            var allocationTypeToReturn = AllocationType.None;
            switch (allocationType)
            {
                case Huxley.API.Entities.AllocationType.None:
                    allocationTypeToReturn = AllocationType.None;
                    break;
                case Huxley.API.Entities.AllocationType.Equally:
                    allocationTypeToReturn = AllocationType.Equally;
                    break;
                case Huxley.API.Entities.AllocationType.Proportionally:
                    allocationTypeToReturn = AllocationType.Proportionally;
                    break;
            }
            return allocationTypeToReturn;
        }

        /// <summary>
        /// This is the reverse direction, with the same None fallback for unlisted values.
        /// </summary>
        public static Huxley.API.Entities.AllocationType MapToAllocationType(this AllocationType allocationType)
        {
            var allocationTypeToReturn = Huxley.API.Entities.AllocationType.None;
            switch (allocationType)
            {
                case AllocationType.None:
                    allocationTypeToReturn = Huxley.API.Entities.AllocationType.None;
                    break;
                case AllocationType.Equally:
                    allocationTypeToReturn = Huxley.API.Entities.AllocationType.Equally;
                    break;
                case AllocationType.Proportionally:
                    allocationTypeToReturn = Huxley.API.Entities.AllocationType.Proportionally;
                    break;
            }
            return allocationTypeToReturn;
        }


        /// <summary>
        /// A null first sequence is treated as empty. Because Enumerable.Union yields distinct
        /// elements under default equality, duplicates already in first collapse too, and second is
        /// not added again if it is already present.
        /// </summary>
        public static IEnumerable<TSource> Union<TSource>(this IEnumerable<TSource> first, TSource second)
        {
            return (first ?? Enumerable.Empty<TSource>()).Union(second.ToEnumerable());
        }

        /// <summary>
        /// Each call returns a new delegate with its own dictionary, so results are shared only by
        /// callers holding that same delegate. A null input throws ArgumentNullException from the
        /// dictionary. If func throws, nothing is stored and the next call with that input runs
        /// func again.
        /// </summary>
        public static Func<TIn, TOut> Memoize<TIn, TOut>(this Func<TIn, TOut> func)
        {
            var cache = new Dictionary<TIn, TOut>();

            return input =>
            {
                if (cache.TryGetValue(input, out var output))
                {
                    return output;
                }

                // The assignment stores the computed value and also serves as the return value, so
                // func runs at most once per distinct input.
                return (cache[input] = func(input));
            };
        }

        /// <summary>
        /// The flag is separate from the result, so a null or default result is still cached, and
        /// func runs at most once after the first success.
        /// </summary>
        public static Func<TOut> Memoize<TOut>(this Func<TOut> func)
        {
            var initialized = false;
            var result = default(TOut);

            return () =>
            {
                if (initialized)
                {
                    return result;
                }

                // The flag is set only after func returns, so an exception leaves the delegate
                // uninitialised and the next call retries.
                result = func();
                initialized = true;

                return result;
            };
        }

        /// <summary>
        /// Translates a Guid into the Id of its lookup entry. The result is null when the map
        /// itself is null or when the Guid has no entry.
        /// </summary>
        public static int? Map(this IDictionary<Guid, ILookup> map, Guid uid)
        {
            if (map == null)
            {
                return null;
            }

            return map.ContainsKey(uid) ? (int?) map[uid].Id : null;
        }

        /// <summary>
        /// Pads the account number to at least four digits with no truncation. For example, (1, 23)
        /// gives "1-0023", and (2, 12345) gives "2-12345".
        /// </summary>
        public static string ToAccountId(short accountType, int accountNumber)
        {
            // format to ensure 4 characters for account number.
            return $"{accountType}-{accountNumber:D4}";
        }

        /// <summary>
        /// Only blank or whitespace-only numbers are turned into null; anything else is returned
        /// exactly as stored, with no reformatting.
        /// </summary>
        public static string ExtractBankAccountNumberNZ(this BankingDetails bankingDetails)
        {
            if (string.IsNullOrWhiteSpace(bankingDetails.BankAccountNumber))
            {
                return null;
            }

            return bankingDetails.BankAccountNumber;
        }

        /// <summary>
        /// New Zealand uses the stored account number as it stands.
        /// </summary>
        public static string ToBankAccountNumberNZ(this AccountBankDetailEntity abde)
        {
            return abde.BankingDetail.AccountNumber;
        }

        /// <summary>
        /// Australia returns a number only when a bank number (BSB) is present; otherwise it
        /// returns null. When bank files are created, the ABA account number is used instead of the
        /// plain one. A null chosen value becomes an empty string through interpolation.
        /// </summary>
        public static string ToBankAccountNumberAU(this AccountBankDetailEntity abde)
        {
            if (!string.IsNullOrWhiteSpace(abde.BankingDetail.BankNumber))
            {
                return $"{(abde.CreateBankFile ? abde.BankingDetail.AbaaccountNumber : abde.BankingDetail.AccountNumber)}";
            }

            return null;
        }

        /// <summary>
        /// Builds up to three parts, each passed to Do with an AppendLine action: the street, a
        /// joined "City State PostalCode" line, and the country. Each non-empty middle part gets a
        /// trailing space, and TrimEnd removes the last one. For example, City null, State "S" and
        /// PostalCode "P" give "S P".
        /// </summary>
        public static string ToFormattedAddress(this AddressEntity address)
        {
            Func<string, string> FormatwithSpace = a => string.IsNullOrEmpty(a) ? a : $"{a} ";
            
            var formattedAddress = new StringBuilder();
            
            address.Street.Do(t => formattedAddress.AppendLine(t));
            (FormatwithSpace(address.City) +
             FormatwithSpace(address.State) +
             FormatwithSpace(address.PostalCode)).TrimEnd()
                .Do(t => formattedAddress.AppendLine(t));
            address.Country.Do(t => formattedAddress.AppendLine(t));

            // Because AppendLine is used, any part that is appended ends with a line terminator.
            return formattedAddress.ToString();
        }

        /// <summary>
        /// Companies return CompanyName. Individuals return Name2, the delimiter and Name, trimmed
        /// of whitespace only. A non-space delimiter therefore survives a missing name: with
        /// delimiter ',' and an empty Name2, the result is ",Y".
        /// </summary>
        public static string ToFormattedPayeeName(this CardEntity ce, char delimiter = ' ')
        {
            return !ce.IsIndividual
                       ? ce.CompanyName
                       : $"{ce.Name2}{delimiter}{ce.Name}".Trim();
        }

        /// <summary>
        /// Only a zero-length array becomes null. A null array stays null, because the comparison
        /// of a null count to 0 is false, and a non-empty array is returned as is.
        /// </summary>
        public static T[] ConvertToNullIfZeroLength<T>(this T[] array)
        {
            return array?.Count() == 0 ? null : array;
        }

        /// <summary>
        /// Normalises empty or whitespace-only strings to null and returns every other string
        /// unchanged.
        /// </summary>
        public static string NullIfWhiteSpace(this string a)
        {
            return string.IsNullOrWhiteSpace(a) ? null : a;
        }

        /// <summary>
        /// An extension method for converting general journal DTOs to general journal contracts.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>GeneralJournal.</returns>
        public static GeneralJournal ToGeneralJournal(this GeneralJournalDto instance)
        {
            // The header is taken from a single DTO row. DisplayID comes from the journal
            // description, the GST reporting method is always Standard, and a null memo becomes an
            // empty string. Lines starts as an empty list, and AddLine fills it.
            return new GeneralJournal
            {
                RowVersion = instance.GeneralJournalChangeCtr.ToLong(),
                DisplayID = instance.GeneralJournalDescription,
                UID = instance.GeneralJournalUID,
                DateOccurred = instance.GeneralJournalDateOccurred,
                Memo = instance.GeneralJournalMemo ?? string.Empty,
                GSTReportingMethod = VALNEVIK.AccountRight.API.Version2.Contracts.GSTReportingMethod.Standard,
                IsYearEndAdjustment = instance.GeneralJournalDateOccurredIs13Period,
                Category = instance.ToCategoryLink(),
                Lines = new List<GeneralJournalLine>(),
                CurrencyExchangeRate = instance.CurrencyExchangeRate
            };
        }

        public static void AddLine(this GeneralJournal generalJournal, GeneralJournalLine generalJournalLine)
        {
            // Copies the existing lines into a new list and appends the new line, replacing the
            // Lines reference instead of mutating it. Lines must be non-null, because the List
            // constructor throws on null. ToGeneralJournal guarantees this by starting with an
            // empty list.
            generalJournal.Lines = new List<GeneralJournalLine>(generalJournal.Lines) {generalJournalLine};
        }

        /// <summary>
        /// An extension method for converting general journal DTOs to general journal line contracts.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>GeneralJournalLine.</returns>
        public static GeneralJournalLine ToGeneralJournalLine(this GeneralJournalDto instance)
        {
            // Null line values default to RowID 0, Amount 0 and IsCredit false, and a null
            // description becomes an empty memo. TaxAmount is fixed at 0 here; CalculateTaxAmount
            // is the method in this class that derives a signed tax figure from the same row.
            return new GeneralJournalLine
            {
                RowID = instance.GeneralJournalLineRecordID.GetValueOrDefault(),
                RowVersion = instance.GeneralJournalLineChangeCtr.ToLong(),
                Account = instance.ToAccountLink(),
                Amount = instance.GeneralJournalLineAmount.GetValueOrDefault(),
                AmountForeign = instance.GeneralJournalLineAmountForeign,
                IsCredit = instance.GeneralJournalLineIsCredit.GetValueOrDefault(),
                Job = instance.ToJobLink(),
                Memo = instance.GeneralJournalLineDescription ?? string.Empty,
                TaxCode = instance.ToTaxCodeLink(),
                TaxAmount = 0.0M,
                UnitCount = instance.GeneralJournalLineUnitCount
            };
        }

        /// <summary>
        /// Returns 0 when the pay behaviour is Tax. Otherwise it returns the tax amount, negated
        /// for tax-on-sales codes. For example, 15 on a TaxOnSales code gives -15, and on any other
        /// code type gives 15.
        /// </summary>
        public static decimal CalculateTaxAmount(this GeneralJournalDto instance)
        {
            if (instance.TaxTransactionComponentPayedBehaviour.GetValueOrDefault() == (short)TaxCodePayBehaviour.Tax)
            {
                return 0.0M;
            }

            var taxAmount = instance.TaxTransactionComponentTaxAmount.GetValueOrDefault();
            return instance.TaxTransactionComponentTaxCodeType.GetValueOrDefault() == (short)TaxCodeType.TaxOnSales
                       ? -1 * taxAmount
                       : taxAmount;
        }

        /// <summary>
        /// Returns null when the row has no foreign currency. Otherwise it applies the same rules
        /// as CalculateTaxAmount to the foreign tax amount, for example 20 on a TaxOnSales code
        /// gives -20.
        /// </summary>
        public static decimal? CalculateTaxAmountForeign(this GeneralJournalDto instance)
        {
            if (!instance.ForeignCurrencyID.HasValue)
            {
                return null;
            }

            if (instance.TaxTransactionComponentPayedBehaviour.GetValueOrDefault() == (short) TaxCodePayBehaviour.Tax)
            {
                return 0.0M;
            }

            var taxAmount = instance.TaxTransactionComponentTaxAmountForeign.GetValueOrDefault();
            return instance.TaxTransactionComponentTaxCodeType.GetValueOrDefault() == (int) TaxCodeType.TaxOnSales
                       ? -1 * taxAmount
                       : taxAmount;
        }

        /// <summary>
        /// Like the other private row-to-link helpers below, this returns null when the row has no
        /// UID for the referenced record.
        /// </summary>
        private static CategoryLink ToCategoryLink(this GeneralJournalDto instance)
        {
            if (instance.CategoryUID == null)
            {
                return null;
            }

            return new CategoryLink
            {
                UID = instance.CategoryUID.GetValueOrDefault(),
                DisplayID = instance.CategoryNumber,
                Name = instance.CategoryName
            };
        }

        /// <summary>
        /// Builds the account link from the row's account UID, name and identifier; a row without
        /// an account UID gives null.
        /// </summary>
        private static AccountLink ToAccountLink(this GeneralJournalDto instance)
        {
            if (instance.AccountUID == null)
            {
                return null;
            }

            return new AccountLink
            {
                UID = instance.AccountUID.GetValueOrDefault(),
                Name = instance.AccountName,
                DisplayID = instance.AccountIdentifier
            };
        }

        /// <summary>
        /// Only the UID and code are carried; a row without a tax code UID gives null.
        /// </summary>
        private static TaxCodeLink ToTaxCodeLink(this GeneralJournalDto instance)
        {
            if (instance.TaxTransactionTaxCodeUID == null)
            {
                return null;
            }

            return new TaxCodeLink
            {
                UID = instance.TaxTransactionTaxCodeUID.GetValueOrDefault(),
                Code = instance.TaxTransactionTaxCode
            };
        }

        /// <summary>
        /// The job number comes from JobIdentifier; a row without a job UID gives null.
        /// </summary>
        private static JobLink ToJobLink(this GeneralJournalDto instance)
        {
            if (instance.JobUID == null)
            {
                return null;
            }

            return new JobLink
            {
                UID = instance.JobUID.GetValueOrDefault(),
                Number = instance.JobIdentifier,
                Name = instance.JobName
            };
        }

        /// <summary>
        /// A stored LayoutValue wins outright. A null line list is replaced with an empty one, so
        /// the scans below never see null.
        /// </summary>
        public static InvoiceLayoutType GetInvoiceLayoutType(this InvoiceQueryDto invoice, List<InvoiceLineQueryDto> invoiceLines)
        {
            if (invoice.LayoutValue != null)
            {
                return (InvoiceLayoutType)invoice.LayoutValue;
            }

            invoiceLines = invoiceLines ?? new List<InvoiceLineQueryDto>();

            // TimeBilling is checked before Item, so an invoice with both kinds of line resolves
            // to TimeBilling.
            if (invoiceLines.Any(x => x.Type == (int)HuxleyInvoiceLineType.TimeBilling))
            {
                return InvoiceLayoutType.TimeBilling;
            }

            if (invoiceLines.Any(x => x.Type == (int)HuxleyInvoiceLineType.Item))
            {
                return InvoiceLayoutType.Itemised;
            }

            // Otherwise the first line that is not a header, footer or subtotal decides. For
            // example, [Header, Professional, Service] gives Professional.
            var invoiceLine = invoiceLines.FirstOrDefault(line =>
                line.Type != (int)HuxleyInvoiceLineType.Header &&
                line.Type != (int)HuxleyInvoiceLineType.Footer &&
                line.Type != (int)HuxleyInvoiceLineType.Subtotal);

            if (invoiceLine != null)
            {
                switch ((HuxleyInvoiceLineType)invoiceLine.Type)
                {
                    case HuxleyInvoiceLineType.Miscellaneous:
                        return InvoiceLayoutType.Miscellaneous;
                    case HuxleyInvoiceLineType.Professional:
                        return InvoiceLayoutType.Professional;
                    case HuxleyInvoiceLineType.Service:
                        return InvoiceLayoutType.Service;
                    case HuxleyInvoiceLineType.PreConversion:
                        return InvoiceLayoutType.PreConversion;
                }
            }

            // Used when there is no content line or the deciding line's type is not listed.
            return InvoiceLayoutType.Service;
        }

        /// <summary>
        /// Gets the type of the purchase order layout.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <param name="orderLines">The order lines.</param>
        /// <returns>
        /// The layout type.
        /// </returns>
        public static LayoutType GetPurchaseOrderLayoutType(this PurchaseOrderQueryDto order, List<PurchaseOrderLineQueryDto> orderLines)
        {
            // The stored value is already a LayoutType, so no cast is needed. Unlike the bill and
            // invoice detectors, no scan for a specific line type happens before the first content
            // line decides.
            if (order.LayoutValue != null)
            {
                return order.LayoutValue.GetValueOrDefault();
            }

            orderLines = orderLines ?? new List<PurchaseOrderLineQueryDto>();

            // If it is not of type header, subtotal, footer then then it is basic with lines.
            var orderLine = orderLines.FirstOrDefault(line => line.Type != PurchaseOrderLineTypes.Header
                                                              && line.Type != PurchaseOrderLineTypes.Footer
                                                              && line.Type != PurchaseOrderLineTypes.Subtotal);

            // Quote lines give Itemised. Other unlisted content types fall through to the Service
            // default below.
            if (orderLine != null)
            {
                switch (orderLine.Type)
                {
                    case PurchaseOrderLineTypes.Basic:
                        return LayoutType.Service;
                    case PurchaseOrderLineTypes.RateBasedService:
                        return LayoutType.Professional;
                    case PurchaseOrderLineTypes.PurchaseAssistanceTimeExpense:
                        return LayoutType.Miscellaneous;
                    case PurchaseOrderLineTypes.Quote:
                        return LayoutType.Itemised;
                }
            }

            return LayoutType.Service;
        }

        public static decimal FromForeignToLocal(this decimal foreignAmount, decimal exchangeRate)
        {
            // Divides by the rate and rounds to two places, with midpoints away from zero. For
            // example, 10 / 3 gives 3.33, and 1.005 / 1 gives 1.01. A zero rate throws
            // DivideByZeroException.
            return Convert.ToDecimal(Math.Round(foreignAmount / exchangeRate, 2, MidpointRounding.AwayFromZero));
        }

        public static QuoteLayoutType MapToQuoteLayoutType(this LayoutType layoutType)
        {
            // Unlisted layouts keep default(QuoteLayoutType), the member with value 0.
            var quoteLayoutTypeToReturn = default(QuoteLayoutType);
            switch (layoutType)
            {
                case LayoutType.Itemised:
                    quoteLayoutTypeToReturn = QuoteLayoutType.Itemised;
                    break;
                case LayoutType.Miscellaneous:
                    quoteLayoutTypeToReturn = QuoteLayoutType.Miscellaneous;
                    break;
                case LayoutType.Professional:
                    quoteLayoutTypeToReturn = QuoteLayoutType.Professional;
                    break;
                case LayoutType.Service:
                    quoteLayoutTypeToReturn = QuoteLayoutType.Service;
                    break;
                case LayoutType.TimeBilling:
                    quoteLayoutTypeToReturn = QuoteLayoutType.TimeBilling;
                    break;
            }
            return quoteLayoutTypeToReturn;
        }

        public static InvoiceLayoutType MapToInvoiceLayoutType(this QuoteLayoutType layoutType)
        {
            // Unlisted quote layouts keep -1 cast to InvoiceLayoutType, unlike the default-0
            // fallback used by MapToQuoteLayoutType.
            var invoiceLayoutTypeToReturn = (InvoiceLayoutType) (-1);
            switch (layoutType)
            {
                case QuoteLayoutType.Itemised:
                    invoiceLayoutTypeToReturn = InvoiceLayoutType.Itemised;
                    break;
                case QuoteLayoutType.Miscellaneous:
                    invoiceLayoutTypeToReturn = InvoiceLayoutType.Miscellaneous;
                    break;
                case QuoteLayoutType.Professional:
                    invoiceLayoutTypeToReturn = InvoiceLayoutType.Professional;
                    break;
                case QuoteLayoutType.Service:
                    invoiceLayoutTypeToReturn = InvoiceLayoutType.Service;
                    break;
                case QuoteLayoutType.TimeBilling:
                    invoiceLayoutTypeToReturn = InvoiceLayoutType.TimeBilling;
                    break;
            }
            return invoiceLayoutTypeToReturn;
        }

        public static QuoteLineType MapToQuoteLineType(this SaleQuoteLineTypes lineType)
        {
            // Every plain item variant, whether basic, FOB, customer-specific, group or kit item,
            // collapses to Item. Unlisted types such as headers keep None.
            var orderLineTypeToReturn = QuoteLineType.None;
            switch (lineType)
            {
                case SaleQuoteLineTypes.RateBasedService:
                    orderLineTypeToReturn = QuoteLineType.Professional;
                    break;
                case SaleQuoteLineTypes.SaleAssistanceTimeExpense:
                    orderLineTypeToReturn = QuoteLineType.Miscellaneous;
                    break;
                case SaleQuoteLineTypes.Basic:
                case SaleQuoteLineTypes.BasicFob:
                case SaleQuoteLineTypes.BasicCustomerSpecific:
                case SaleQuoteLineTypes.Group:
                case SaleQuoteLineTypes.KitItem:
                    orderLineTypeToReturn = QuoteLineType.Item;
                    break;
            }
            return orderLineTypeToReturn;
        }

        /// <summary>
        /// Maps to apilayout type.
        /// </summary>
        /// <param name="layoutType">Type of the layout.</param>
        /// <returns></returns>
        public static OrderLayoutType MapToOrderLayoutType(this LayoutType layoutType)
        {
            // Unlisted layouts keep default(OrderLayoutType), the member with value 0.
            var apiLayoutType = default(OrderLayoutType);
            switch (layoutType)
            {
                case LayoutType.Itemised:
                    apiLayoutType = OrderLayoutType.Itemised;
                    break;
                case LayoutType.Miscellaneous:
                    apiLayoutType = OrderLayoutType.Miscellaneous;
                    break;
                case LayoutType.Professional:
                    apiLayoutType = OrderLayoutType.Professional;
                    break;
                case LayoutType.Service:
                    apiLayoutType = OrderLayoutType.Service;
                    break;
                case LayoutType.TimeBilling:
                    apiLayoutType = OrderLayoutType.TimeBilling;
                    break;
            }
            return apiLayoutType;
        }

        /// <summary>
        /// Maps to invoice layoutType
        /// </summary>
        /// <param name="layoutType"></param>
        /// <returns></returns>
        public static InvoiceLayoutType MapToInvoiceLayoutType(this OrderLayoutType layoutType)
        {
            // Unlisted order layouts keep -1 cast to InvoiceLayoutType.
            var invoiceLayoutType = (InvoiceLayoutType)(-1);
            switch (layoutType)
            {
                case OrderLayoutType.Itemised:
                    invoiceLayoutType = InvoiceLayoutType.Itemised;
                    break;
                case OrderLayoutType.Miscellaneous:
                    invoiceLayoutType = InvoiceLayoutType.Miscellaneous;
                    break;
                case OrderLayoutType.Professional:
                    invoiceLayoutType = InvoiceLayoutType.Professional;
                    break;
                case OrderLayoutType.Service:
                    invoiceLayoutType = InvoiceLayoutType.Service;
                    break;
                case OrderLayoutType.TimeBilling:
                    invoiceLayoutType = InvoiceLayoutType.TimeBilling;
                    break;
            }

            return invoiceLayoutType;
        }

        /// <summary>
        /// Maps to api order status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static OrderStatus MapToOrderStatus(this SaleOrderStatus status)
        {
            // Any status other than Closed maps to Open.
            var statusToReturn = OrderStatus.Open;
            switch (status)
            {
                case SaleOrderStatus.Open:
                    statusToReturn = OrderStatus.Open;
                    break;
                case SaleOrderStatus.Closed:
                    statusToReturn = OrderStatus.Closed;
                    break;
            }

            return statusToReturn;
        }

        /// <summary>
        /// Maps to hux sale order status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static SaleOrderStatus MapToSaleOrderStatus(this OrderStatus status)
        {
            // Any status other than Closed maps to Open.
            var statusToReturn = SaleOrderStatus.Open;
            switch (status)
            {
                case OrderStatus.Open:
                    statusToReturn = SaleOrderStatus.Open;
                    break;
                case OrderStatus.Closed:
                    statusToReturn = SaleOrderStatus.Closed;
                    break;
            }
            return statusToReturn;
        }

        public static OrderLineType MapToOrderLineType(this SaleOrderLineTypes lineType)
        {
            // Basic, FOB, customer-specific, group and kit-item sale order lines all become Item.
            // Unlisted types keep None.
            var orderLineTypeToReturn = OrderLineType.None;
            switch (lineType)
            {
                case SaleOrderLineTypes.RateBasedService:
                    orderLineTypeToReturn = OrderLineType.Professional;
                    break;
                case SaleOrderLineTypes.SaleAssistanceTimeExpense:
                    orderLineTypeToReturn = OrderLineType.Miscellaneous;
                    break;
                case SaleOrderLineTypes.Basic:
                case SaleOrderLineTypes.BasicFob:
                case SaleOrderLineTypes.BasicCustomerSpecific:
                case SaleOrderLineTypes.Group:
                case SaleOrderLineTypes.KitItem:
                    orderLineTypeToReturn = OrderLineType.Item;
                    break;
            }
            return orderLineTypeToReturn;
        }

        public static DocumentAction MapToDocumentAction(this Huxley.API.Enums.DocumentAction documentAction)
        {
            // Unlisted actions fall through to 0 cast to the contract DocumentAction.
            switch (documentAction)
            {
                case Huxley.API.Enums.DocumentAction.Print:
                    return DocumentAction.Print;
                case Huxley.API.Enums.DocumentAction.Email:
                    return DocumentAction.Email;
                case Huxley.API.Enums.DocumentAction.PrintMark:
                    return DocumentAction.PrintMark;
                case Huxley.API.Enums.DocumentAction.EmailMark:
                    return DocumentAction.EmailMark;
            }

            return 0;
        }

        public static Huxley.API.Enums.DocumentAction MapToDocumentAction(this DocumentAction documentAction)
        {
            // Unlisted actions fall through to 0 cast to the Huxley DocumentAction.
            switch (documentAction)
            {
                case DocumentAction.Print:
                    return Huxley.API.Enums.DocumentAction.Print;
                case DocumentAction.Email:
                    return Huxley.API.Enums.DocumentAction.Email;
                case DocumentAction.PrintMark:
                    return Huxley.API.Enums.DocumentAction.PrintMark;
                case DocumentAction.EmailMark:
                    return Huxley.API.Enums.DocumentAction.EmailMark;
            }

            return 0;
        }

        public static ProfitLossDistributionEntityType MapToProfitLossDistributionEntityType(
            this ProfitSplitCompanyType layoutType)
        {
            // Unlike the enum mappings that fall back to a default, an unlisted company type
            // throws InvalidOperationException.
            switch (layoutType)
            {
                case ProfitSplitCompanyType.None:
                    return ProfitLossDistributionEntityType.None;
                case ProfitSplitCompanyType.Custom:
                    return ProfitLossDistributionEntityType.Custom;
                case ProfitSplitCompanyType.FullPath:
                    return ProfitLossDistributionEntityType.FullPath;
                default:
                    throw new InvalidOperationException();
            }
        }

        public static ProfitLossDistributionUnit MapToProfitLossDistributionUnit(this ProfitSplitAllocationType layoutType)
        {
            // FixedAmount becomes Amount. Any other allocation type throws
            // InvalidOperationException.
            switch (layoutType)
            {
                case ProfitSplitAllocationType.Percentage:
                    return ProfitLossDistributionUnit.Percentage;
                case ProfitSplitAllocationType.FixedAmount:
                    return ProfitLossDistributionUnit.Amount;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Purchases the order status to api order status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "RedundantCaseLabel")]
        public static PurchaseOrderStatus MapToApiPurchaseOrderStatusOrderStatus(this Huxley.API.Entities.PurchaseOrderStatus status)
        {
            // Any status other than Closed maps to Open.
            var statusToReturn = PurchaseOrderStatus.Open;
            switch (status)
            {
                case Huxley.API.Entities.PurchaseOrderStatus.Open:
                    statusToReturn = PurchaseOrderStatus.Open;
                    break;
                case Huxley.API.Entities.PurchaseOrderStatus.Closed:
                    statusToReturn = PurchaseOrderStatus.Closed;
                    break;
            }
            return statusToReturn;
        }


        /// <summary>
        /// Maps to purchase order status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        public static Huxley.API.Entities.PurchaseOrderStatus MapToPurchaseOrderStatus(this PurchaseOrderStatus status)
        {
            // Any status other than Closed maps to Open.
            var statusToReturn = Huxley.API.Entities.PurchaseOrderStatus.Open;
            switch (status)
            {
                case PurchaseOrderStatus.Open:
                    statusToReturn = Huxley.API.Entities.PurchaseOrderStatus.Open;
                    break;
                case PurchaseOrderStatus.Closed:
                    statusToReturn = Huxley.API.Entities.PurchaseOrderStatus.Closed;
                    break;
            }
            return statusToReturn;
        }

        /// <summary>
        /// Maps to order line type.
        /// </summary>
        /// <param name="lineType">Type of the line.</param>
        /// <returns></returns>
        public static OrderLineType MapToOrderLineType(this Huxley.API.Enums.PurchaseOrderLineTypes lineType)
        {
            // FobDelivered, group and kit-item lines join Basic as Item. Unlisted types, including
            // Quote, keep None.
            var orderLineTypeToReturn = OrderLineType.None;
            switch (lineType)
            {
                case Huxley.API.Enums.PurchaseOrderLineTypes.RateBasedService:
                    orderLineTypeToReturn = OrderLineType.Professional;
                    break;
                case Huxley.API.Enums.PurchaseOrderLineTypes.PurchaseAssistanceTimeExpense:
                    orderLineTypeToReturn = OrderLineType.Miscellaneous;
                    break;
                case Huxley.API.Enums.PurchaseOrderLineTypes.Basic:
                case Huxley.API.Enums.PurchaseOrderLineTypes.FobDelivered:
                case Huxley.API.Enums.PurchaseOrderLineTypes.Group:
                case Huxley.API.Enums.PurchaseOrderLineTypes.KitItem:
                    orderLineTypeToReturn = OrderLineType.Item;
                    break;
            }
            return orderLineTypeToReturn;
        }

        public static PurchaseLayoutType MapToPurchaseLayoutType(this LayoutType layoutType)
        {
            // TimeBilling has no case here, so it and any other unlisted layout stay at -1 cast to
            // PurchaseLayoutType.
            var apiLayoutType = (PurchaseLayoutType) (-1);

            switch (layoutType)
            {
                case LayoutType.Itemised:
                    apiLayoutType = PurchaseLayoutType.Itemised;
                    break;
                case LayoutType.Miscellaneous:
                    apiLayoutType = PurchaseLayoutType.Miscellaneous;
                    break;
                case LayoutType.Professional:
                    apiLayoutType = PurchaseLayoutType.Professional;
                    break;
                case LayoutType.Service:
                    apiLayoutType = PurchaseLayoutType.Service;
                    break;
            }

            return apiLayoutType;
        }

        public static StatementStatus MapToStatementStatus(this FeedTransactionStatus huxleyStatementStatus)
        {
            // Only Reconciled, New and Discarded are mapped; any other feed status throws
            // NotImplementedException.
            switch (huxleyStatementStatus)
            {
                case FeedTransactionStatus.Reconciled:
                    return StatementStatus.Reconciled;
                case FeedTransactionStatus.New:
                    return StatementStatus.New;
                case FeedTransactionStatus.Discarded:
                    return StatementStatus.Discarded;
                default:
                    throw new NotImplementedException();
            }
        }

        public static FeedTransactionStatus MapToFeedTransactionStatus(this StatementStatus statementStatus)
        {
            // This is the reverse mapping; any statement status other than the three listed throws
            // NotImplementedException.
            switch (statementStatus)
            {
                case StatementStatus.Reconciled:
                    return FeedTransactionStatus.Reconciled;
                case StatementStatus.New:
                    return FeedTransactionStatus.New;
                case StatementStatus.Discarded:
                    return FeedTransactionStatus.Discarded;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
