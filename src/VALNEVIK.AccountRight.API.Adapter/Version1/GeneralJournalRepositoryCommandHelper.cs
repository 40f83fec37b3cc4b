/*
 * Maps an API general journal onto a Huxley general accounting event aggregate, covering header
 * fields, the category, the lines and the tax on each line. MapApiEntityToHuxleyAggregate runs the
 * steps in a fixed order. MapParent sets the header and resolves the category. PrepareForMapLines
 * pairs each contract line with an existing event line or a new one, then empties the aggregate's
 * lines. MapLines resolves account and job keys in one batch each and adds the lines back in
 * contract order. SetTaxOnLine then applies tax by line position, so that order must hold.
 */
using E = VALNEVIK.Huxley.API.Entities;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Services.Accounting;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Utilities.Reflection;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public partial class GeneralJournalRepositoryCommandHelper : CommandHelperBase<E.IGeneralAccountingEvent, GeneralJournal, IGeneralAccountingServiceLocalTax>
    {
        /// <summary>
        /// Assigned as the account or job key when a non-blank id was supplied but no matching
        /// record was found, as distinct from null, which means no id was given.
        /// </summary>
        private const int C_UNKNOWN_FOREIGN_KEY_VALUE = 0;

        public GeneralJournalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Tax codes are loaded once up front and passed down, so per-line tax resolution does not
        /// query them again.
        /// </summary>
        public override E.IGeneralAccountingEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, GeneralJournal apiEntity, E.IGeneralAccountingEvent huxleyAggregate, params object[] args)
        {
            var service = companyFile.CreateService<IGeneralAccountingServiceLocalTax>();
            var taxCodeLookup = new TaxCodeLookup(companyFile);
            var taxCodes = taxCodeLookup.TaxCodes;

            MapParent(companyFile, apiEntity, huxleyAggregate);

            // With no contract lines the header and category are still mapped, because MapParent
            // has already run; every event line is removed and no tax is applied.
            if (apiEntity.Lines == null || !apiEntity.Lines.Any())
            {
                huxleyAggregate.Lines.Clear();
                return huxleyAggregate;
            }

            // The returned pairs are the only surviving lines, since the aggregate's Lines
            // collection is empty after this call until MapLines refills it.
            var lineMap = PrepareForMapLines(apiEntity, service, huxleyAggregate);

            MapLines(companyFile, apiEntity, lineMap, huxleyAggregate);

            SetTaxOnLine(apiEntity, service, lineMap, huxleyAggregate, taxCodes);

            return huxleyAggregate;
        }

        /// <summary>
        /// The event's EventId serves as the aggregate's identifier.
        /// </summary>
        protected override string GetIdFromAggregate(E.IGeneralAccountingEvent huxleyAggregate)
        {
            return huxleyAggregate.EventId;
        }

        /// <summary>
        /// Each surrogate key is split into a pair whose Item1 is matched against the account type
        /// and Item2 against the account number, in a single IN query. The result maps each fetched
        /// account's id string to its RecordId. Keys with no matching account are simply absent,
        /// which callers treat as unknown.
        /// </summary>
        public IDictionary<string, int> GetAccountsKeysMap(ApiCompanyFile accountRightCompanyFile, string[] rgAccountSurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var accounts = rgAccountSurrogateKey.Select(a => a.SplitAccountSurrogateKey()).ToList();
                var query = new QueryFactory()
                    .Account
                    .Where(InPredicateProducers.In(
                        AccountFields.AcctType.As("Item1"),
                        AccountFields.AccountNumber.As("Item2"),
                        accounts))
                    .Include(
                        AccountFields.RecordId,
                        AccountFields.AcctType,
                        AccountFields.AccountNumber);

                var returnValue = adapter.FetchQueryEntity(query).ToDictionary(k => k.ToAccountId(), v => v.RecordId);

                return returnValue;
            }
        }

        /// <summary>
        /// Pairs each contract line with the event line whose Id equals its RowId, or with a fresh
        /// line from the service when none matches. Event lines that no contract line refers to are
        /// dropped by the Clear below.
        /// </summary>
        private static Tuple<GeneralJournalLine, E.IGeneralAccountingEventLine>[] PrepareForMapLines(GeneralJournal apiEntity, IGeneralAccountingServiceLocalTax huxleyAggregateService, E.IGeneralAccountingEvent huxleyAggregate)
        {
            var huxleyLines = huxleyAggregate.Lines.Where(evl => apiEntity.Lines.Select(gjl => gjl.RowId).Contains(evl.Id));
            var comparisonList = from gjl in apiEntity.Lines
                                 join evl in huxleyLines on gjl.RowId equals evl.Id into listJoin
                                 from subEvl in listJoin.DefaultIfEmpty()
                                 select new { gjl = gjl, subEvl = subEvl };

            // ToArray forces the lazy join now; it enumerates huxleyAggregate.Lines, so deferring
            // it past the Clear would see no existing lines and replace every line with a new one.
            var list = comparisonList.Select(a => new Tuple<GeneralJournalLine, E.IGeneralAccountingEventLine>(a.gjl, a.subEvl ?? huxleyAggregateService.GetLine())).ToArray();
            huxleyAggregate.Lines.Clear();

            return list;
        }

        /// <summary>
        /// Copies header fields and resolves the category id to its record key.
        /// </summary>
        private void MapParent(ApiCompanyFile companyFile, GeneralJournal apiEntity, E.IGeneralAccountingEvent huxleyAggregate)
        {
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.EventId = apiEntity.Id;
            huxleyAggregate.DateOccurred = apiEntity.DateOccurred;
            huxleyAggregate.Memo = apiEntity.Memo;

            // Set IsYearEndAdjust on Huxley aggregate
            huxleyAggregate.DateOccurredIs13Period = apiEntity.IsYearEndAdjustment;

            if (String.IsNullOrWhiteSpace(apiEntity.CategoryId))
            {
                huxleyAggregate.CategoryId = null;
                return;
            }

            // One entry is the expected result. More than one makes SingleOrDefault throw, which
            // becomes VALNEVIK0401, and none yields the default pair, which becomes VALNEVIK0400.
            var categoriesLookup = GetCategoriesKeysMap(companyFile, new[] { apiEntity.CategoryId });
            KeyValuePair<string, int>? singleCategory;

            try
            {
                singleCategory = categoriesLookup.SingleOrDefault();
            }
            catch (InvalidOperationException)
            {
                var validationError = new ValidationResult(ValidationErrorCodes.VALNEVIK0401, ObjectDescriber.GetName<GeneralJournal, string>((b) => b.CategoryId));
                throw new ValidationException(new[] { validationError });
            }

            if (singleCategory.Equals(default(KeyValuePair<string, int>)))
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.VALNEVIK0400, ObjectDescriber.GetName<GeneralJournal, string>((b) => b.CategoryId)) });
            }

            huxleyAggregate.CategoryId = singleCategory.Value.Value;
        }

        /// <summary>
        /// Account and job keys are fetched once for all lines before the loop rather than per
        /// line.
        /// </summary>
        private void MapLines(ApiCompanyFile companyFile, GeneralJournal generalJournal, Tuple<GeneralJournalLine, E.IGeneralAccountingEventLine>[] linesMap, E.IGeneralAccountingEvent gae)
        {
            var accounts = GetAccountsKeysMap(companyFile, linesMap);
            var jobs = GetJobsKeysMap(companyFile, linesMap);

            foreach (var lineItem in linesMap)
            {
                var contractLine = lineItem.Item1;
                var huxleyLine = lineItem.Item2;

                huxleyLine.ChangeCtr = contractLine.RowVersion.ToBytes();

                // Only a tax-inclusive journal with an overridden tax stores a net amount. For
                // example, Amount 110 with TaxAmount 10 stores 100. A tax-inclusive line without
                // an override keeps its gross amount here, and SetTax passes that amount on as
                // tax-inclusive.
                if (generalJournal.IsTaxInclusive && contractLine.IsOverridenTaxAmount)
                {
                    huxleyLine.Amount.Value = contractLine.Amount - contractLine.TaxAmount;
                }
                else
                {
                    huxleyLine.Amount.Value = contractLine.Amount;
                }

                huxleyLine.IsCredit = contractLine.IsCredit;
                huxleyLine.Description = contractLine.Memo;

                if (String.IsNullOrWhiteSpace(contractLine.AccountId))
                {
                    huxleyLine.AccountId = null;
                }
                else
                {
                    // The format is checked before lookup. The lookup uses the dictionary's own
                    // key comparison, unlike the case-insensitive job match below.
                    contractLine.AccountId.ValidateAccountIdFormat<GeneralJournalLine>(a => a.AccountId);
                    huxleyLine.AccountId = accounts.TryGetValue(contractLine.AccountId, out var account) ? account : C_UNKNOWN_FOREIGN_KEY_VALUE;
                }

                if (String.IsNullOrWhiteSpace(contractLine.JobId))
                {
                    huxleyLine.JobId = null;
                }
                else
                {
                    // Jobs are matched ignoring case. Two keys differing only in case make
                    // SingleOrDefault throw, which becomes VALNEVIK0700, and no match gives the
                    // unknown key.
                    var job = jobs.Where(t => String.Equals(t.Key, contractLine.JobId, StringComparison.InvariantCultureIgnoreCase));
                    KeyValuePair<string, int>? singleJob;
                    try
                    {
                        singleJob = job.SingleOrDefault();
                    }
                    catch (InvalidOperationException)
                    {
                        var validationError = new ValidationResult(ValidationErrorCodes.VALNEVIK0700, ObjectDescriber.GetName<GeneralJournalLine, string>((b) => b.JobId));
                        throw new ValidationException(new[] { validationError });
                    }

                    huxleyLine.JobId = singleJob.Equals(default(KeyValuePair<string, int>))
                        ? C_UNKNOWN_FOREIGN_KEY_VALUE
                        : singleJob.Value.Value;
                }


                // Lines are added in linesMap order, so a line's index in linesMap equals its
                // index in gae.Lines, which SetTaxOnLine relies on.
                gae.Lines.Add(huxleyLine);
            }
        }

        /// <summary>
        /// Chooses the SetTaxLocally overload. Without an amount, tax is worked from the stored net
        /// line amount. With line.Amount, tax is derived from the gross amount of a tax-inclusive
        /// line whose tax is not overridden.
        /// </summary>
        private static void SetTax(IGeneralAccountingServiceLocalTax generalAccountingEventService, E.IGeneralAccountingEvent _event, E.ITaxCode taxCode, GeneralJournal instance, GeneralJournalLine line, int iLine, IDictionary<int, E.ITaxCode> taxCodes)
        {
            var isGstReportingMethodSaleInvoice = instance.GSTReportingMethod == GSTReportingMethod.SaleInvoice;
            
            if (instance.IsTaxInclusive)
            {
                if (line.IsOverridenTaxAmount)
                {
                    //means overriding the tax amount, lineAmount will always be tax exclusive
                    generalAccountingEventService.SetTaxLocally(_event, iLine, taxCode, isGstReportingMethodSaleInvoice, taxCodes);
                }
                else
                {
                    //means calculate tax amount from the overall line amount, the overall line mount will always be tax inclusive
                    generalAccountingEventService.SetTaxLocally(_event, iLine, taxCode, isGstReportingMethodSaleInvoice, line.Amount, taxCodes);
                }
            }
            else
            {
                //line amount will always tax exclusive, same thing as overriding tax
                generalAccountingEventService.SetTaxLocally(_event, iLine, taxCode, isGstReportingMethodSaleInvoice, taxCodes);
            }
        }

        /// <summary>
        /// Resolves each line's tax code by its Code, ignoring case, then applies tax at that
        /// line's position. Codes that match more than once raise VALNEVIK0601 and codes with no
        /// match raise VALNEVIK0600. A blank TaxCodeId passes a null code to SetTax.
        /// </summary>
        private static void SetTaxOnLine(GeneralJournal generalJournal, IGeneralAccountingServiceLocalTax generalAccountingService, Tuple<GeneralJournalLine, E.IGeneralAccountingEventLine>[] linesMap, E.IGeneralAccountingEvent _event, IDictionary<int, E.ITaxCode> taxCodes)
        {
            foreach (var lineItem in linesMap)
            {
                var contractLine = lineItem.Item1;
                var huxleyLine = lineItem.Item2;

                E.ITaxCode taxCode = null;
                if (!String.IsNullOrWhiteSpace(contractLine.TaxCodeId))
                {
                    try
                    {
                        taxCode = taxCodes.Values.SingleOrDefault(t => String.Equals(t.Code, contractLine.TaxCodeId, StringComparison.InvariantCultureIgnoreCase));
                    }
                    catch (InvalidOperationException)
                    {
                        throw new ValidationException(new[] {new ValidationResult(ValidationErrorCodes.VALNEVIK0601, ObjectDescriber.GetName<GeneralJournalLine, string>((b) => b.TaxCodeId))});
                    }

                    if (taxCode == null)
                    {
                        throw new ValidationException(new[] {new ValidationResult(ValidationErrorCodes.VALNEVIK0600, ObjectDescriber.GetName<GeneralJournalLine, string>((b) => b.TaxCodeId))});
                    }
                }

                // Array.IndexOf gives the pair's position, which matches the line's position in
                // the event's Lines after MapLines.
                SetTax(generalAccountingService, _event, taxCode, generalJournal, contractLine, Array.IndexOf(linesMap, lineItem), taxCodes);

                // The override runs after SetTax so that it replaces the amount just computed on
                // the tax component. It is skipped when no tax code was given.
                if (taxCode != null && contractLine.IsOverridenTaxAmount)
                {
                    OverrideTaxAmountForNonConsolidatedTaxCode(huxleyLine, taxCode, contractLine);
                }
            }
        }

        /// <summary>
        /// Writes the caller's tax amount onto the single tax component. Nothing happens when the
        /// line has no tax transaction or no components, and more than one component raises
        /// NotSupportedException.
        /// </summary>
        private static void OverrideTaxAmountForNonConsolidatedTaxCode(E.IGeneralAccountingEventLine eventLine, E.ITaxCode taxCode, GeneralJournalLine line)
        {
            if (eventLine.TaxTransaction == null || !eventLine.TaxTransaction.Component.Any())
            {
                return;
            }

            var components = eventLine.TaxTransaction.Component.ToArray();

            if (components.Count() > 1)
            {
                throw new NotSupportedException("OverrideTaxAmount on consolidated tax codes is not supported yet.");
            }

            // PaygTax codes store the amount negated; a TaxAmount of 25 becomes -25.
            if (taxCode.CodeType == Huxley.API.Entities.TaxCodeType.PaygTax)
            {
                components.First().Amount.Value = line.TaxAmount * (-1);
            }
            else
            {
                components.First().Amount.Value = line.TaxAmount;
            }
        }

        /// <summary>
        /// Collects distinct non-blank job ids and queries only when at least one exists, otherwise
        /// returning an empty map. Distinct compares with case, so case variants are each sent.
        /// </summary>
        private IDictionary<string, int> GetJobsKeysMap(ApiCompanyFile companyFile, IEnumerable<Tuple<GeneralJournalLine, E.IGeneralAccountingEventLine>> linesMap)
        {
            var jobsSorrogatKeys = linesMap.Where(t => !String.IsNullOrWhiteSpace(t.Item1.JobId)).Select(t => t.Item1.JobId).Distinct().ToArray();

            return jobsSorrogatKeys.Any()
                ? GetJobsKeysMap(companyFile, jobsSorrogatKeys)
                : new Dictionary<string, int>();
        }

        /// <summary>
        /// Same as the job map: distinct non-blank account ids, with an empty map and no query when
        /// there are none.
        /// </summary>
        private IDictionary<string, int> GetAccountsKeysMap(ApiCompanyFile companyFile, IEnumerable<Tuple<GeneralJournalLine, E.IGeneralAccountingEventLine>> linesMap)
        {
            var accountsSurrogateKeys = linesMap.Where(t => !String.IsNullOrWhiteSpace(t.Item1.AccountId)).Select(t => t.Item1.AccountId).Distinct().ToArray();

            return accountsSurrogateKeys.Any()
                ? GetAccountsKeysMap(companyFile, accountsSurrogateKeys)
                : new Dictionary<string, int>();
        }
    }
}
