/*
 * Converts a general journal request into an accounting event aggregate and saves it through the
 * record journal container service. Each insert or update path first gets an aggregate: a new one
 * from the factory, or an existing one loaded by primary key. It then runs the multi-currency
 * check, which can rewrite the request's ForeignCurrency. Next ProcessContainer maps and saves the
 * aggregate and turns the stored integer id into a business event UID. The overloads that return
 * an entity then read the saved journal back through that UID. The helpers read the request's
 * lookups through the shared _data field; delete only resolves the primary key and removes the
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
using MultVal = VALNEVIK.AccountRight.API.Adapter.Version2.MultiCurrency.MultiCurrencyValidation;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Huxley.ApplicationServices.Container;
    using Huxley.ApplicationServices.Container.API;
    using Huxley.API.Entities;
    using Huxley.API.Services.Accounting;

    public partial class GeneralJournalRepositoryCommandHelper : CommandHelperBase4<IGeneralAccountingEvent, Contracts.GeneralJournal, IGeneralAccountingServiceLocalTax, ICommandContext>
    {
        /// <summary>
        /// Lookups for the journal being processed. MapParent, MapLines, Validate and
        /// IsForeignTransaction all read it, so it must belong to the current request before any of
        /// them run.
        /// </summary>
        private DependantData _data;

        /// <summary>
        /// Resolves line tax codes by UID for SetTaxOnLine.
        /// </summary>
        protected TaxCodeLookup TaxCodeLookup { get; set; }

        public GeneralJournalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Returns the saved journal as re-read through getEntityFromSurrogateKeyFunc, not the
        /// request object that was passed in.
        /// </summary>
        protected override Contracts.GeneralJournal InsertInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            Contracts.GeneralJournal apiEntity,
            OperationContext context,
            Func<IApiCompanyFile, string, Contracts.GeneralJournal> getEntityFromSurrogateKeyFunc,
            Func<IGeneralAccountingServiceLocalTax, IGeneralAccountingEvent> newItemFactory = null,
            params object[] args)
        {
            // With no factory given, a blank aggregate comes from GetNewItem on a service created
            // for this company file.
            newItemFactory = newItemFactory
                ?? (service => service.GetNewItem());
            var newItem = newItemFactory(apiCompanyFile.CreateService<IGeneralAccountingServiceLocalTax>());
            // Runs before mapping because it can overwrite ForeignCurrency.Code and RecordId,
            // which the mapping then relies on; a failure throws before anything is saved.
            MultiCurrencyValidationCheck(apiCompanyFile, apiEntity);
            return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, newItem);
        }

        protected override Contracts.GeneralJournal UpdateInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            Contracts.GeneralJournal apiEntity,
            OperationContext context,
            int primaryKey,
            Func<IApiCompanyFile, string, Contracts.GeneralJournal> getEntityFromSurrogateKeyFunc,
            params object[] args)
        {
            IGeneralAccountingServiceLocalTax generalJournalService
                = apiCompanyFile.CreateService<IGeneralAccountingServiceLocalTax>();
            // A missing record throws Error3000 before any currency validation or mapping takes
            // place.
            var generalJournal = ProfileOperation(
                () => generalJournalService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");
            if (generalJournal == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.Error3000);
            }

            MultiCurrencyValidationCheck(apiCompanyFile, apiEntity);
            return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, generalJournal);
        }

        /// <summary>
        /// Same flow as the entity-returning insert, but returns only the business event UID, so no
        /// read-back query runs.
        /// </summary>
        protected override Guid InsertInternal(
            ApiCompanyFile apiCompanyFile,
            Contracts.GeneralJournal apiEntity,
            OperationContext context,
            Func<IGeneralAccountingServiceLocalTax, IGeneralAccountingEvent> newItemFactory = null,
            params object[] args)
        {
            newItemFactory = newItemFactory
                ?? (service => service.GetNewItem());
            var newItem = newItemFactory(apiCompanyFile.CreateService<IGeneralAccountingServiceLocalTax>());
            MultiCurrencyValidationCheck(apiCompanyFile, apiEntity);
            return ProcessContainer(apiCompanyFile, apiEntity, context, newItem);
        }

        /// <summary>
        /// Same as the entity-returning update, except that it returns the business event UID
        /// instead of re-reading the journal.
        /// </summary>
        protected override Guid UpdateInternal(
            ApiCompanyFile apiCompanyFile,
            Contracts.GeneralJournal apiEntity,
            OperationContext context,
            int primaryKey,
            params object[] args)
        {
            IGeneralAccountingServiceLocalTax generalJournalService
                = apiCompanyFile.CreateService<IGeneralAccountingServiceLocalTax>();
            var generalJournal = ProfileOperation(
                () => generalJournalService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");
            if (generalJournal == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.Error3000);
            }

            MultiCurrencyValidationCheck(apiCompanyFile, apiEntity);
            return ProcessContainer(apiCompanyFile, apiEntity, context, generalJournal);
        }

        protected override void DeleteInternal(
            ApiCompanyFile apiCompanyFile,
            OperationContext operationContext,
            string surrogateKey,
            IRepositoryQueryHelper queryHelper)
        {
            // Converts the public surrogate key to the internal primary key; an unknown key is
            // reported as not found, not as a delete failure.
            var id = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
            if (!id.HasValue)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.Error3000);
            }

            var recordJournalContainerService = apiCompanyFile.CreateService<IRecordJournalContainerService>();
            ProfileOperation(
                () =>
                {
                    // WarningsAsErrors is passed through so the service decides whether warnings
                    // stop the delete.
                    recordJournalContainerService.DeleteItem(id.Value, operationContext.WarningsAsErrors);
                }, 
                "DeleteInternal=>DeleteItem");
        }

        /// <summary>
        /// Saves through the Guid overload, then reads the journal back using the string form of
        /// the returned UID.
        /// </summary>
        private Contracts.GeneralJournal ProcessContainer(
            IApiCompanyFile companyFile, 
            ApiCompanyFile apiCompanyFile, 
            Contracts.GeneralJournal apiEntity, 
            OperationContext context, 
            Func<IApiCompanyFile, string, Contracts.GeneralJournal> getEntityFromSurrogateKeyFunc,
            IGeneralAccountingEvent existingAggregate)
        {
            var surrogateKey = ProcessContainer(apiCompanyFile, apiEntity, context, existingAggregate);
            return ProfileOperation(
                () => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()),
                "ProcessContainer=>getEntityFromSurrogateKeyFunc");
        }

        /// <summary>
        /// Maps the request onto the aggregate, wraps it in a RecordJournalContainer and saves it.
        /// With WarningsAsErrors set, it uses the overload that reports validation results and
        /// raises them when that call returns false. Otherwise the plain overload is used and any
        /// results are not inspected. Either way, the integer id the service returns is converted
        /// into the business event UID given back to the caller.
        /// </summary>
        private Guid ProcessContainer(ApiCompanyFile apiCompanyFile, Contracts.GeneralJournal apiEntity, OperationContext context, IGeneralAccountingEvent existingAggregate)
        {
            var recordJournalContainer = new RecordJournalContainer
            {
                GeneralAccountingEvent = ProfileOperation(
                    () => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate),
                        "ProcessContainer=>MapApiEntityToHuxleyAggregate")
            };

            int? updatedId;
            var recordJournalContainerService = apiCompanyFile.CreateService<IRecordJournalContainerService>();
            if (context.WarningsAsErrors)
            {
                if (!recordJournalContainerService
                    .ProcessContainer(recordJournalContainer, out IEnumerable<IValidationResult> validationResult, out updatedId))
                {
                    // A null result set is replaced with an empty one so
                    // ProcessHuxleyValidationErrors always receives a sequence.
                    ProcessHuxleyValidationErrors(validationResult ?? Enumerable.Empty<IValidationResult>());
                }
            }
            else
            {
                recordJournalContainerService.ProcessContainer(recordJournalContainer, out updatedId);
            }

            if (!updatedId.HasValue)
            {
                throw new NotImplementedException();
            }

            // The service reports an integer id, but callers address journals by UID, so the id is
            // translated here.
            return ProfileOperation(
                () => CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, updatedId.Value),
                $"GetBusinessEventUid({updatedId})");            
        }

        /// <summary>
        /// Builds one lazy sequence of results and forces it with ToArray. It checks that any given
        /// category exists (looked up through _data rather than the uid argument), that line RowIDs
        /// are not repeated, and each line's tax code. The tax code check is skipped when Lines is
        /// null. It then checks required fields per line and, for foreign-currency journals only,
        /// the foreign line rules.
        /// </summary>
        private ValidationResult[] Validate(Contracts.GeneralJournal apiEntity, IGeneralAccountingEvent huxleyAggregate)
        {
            var results = Enumerable.Empty<ValidationResult>();

            results = results
                .Concat(
                    CategoryValidator.ValidateNonNullCategoryExists(apiEntity.Category, uid => _data.GetCategoryId(),
                        JSonPath.PathFor<Contracts.GeneralJournal, Guid>(g => g.Category.UID)))
                .Concat(
                    HuxleyMappingValidator.ValidateNonDuplicateRowIds(apiEntity.Lines,
                        JSonPath
                            .PathFor<Contracts.GeneralJournal,
                                IEnumerable<Contracts.GeneralJournalLine>>(r => r.Lines)))
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany((line, i) => ValidateTaxCode(line, i)), Enumerable.Empty<ValidationResult>()));


            results = results
                .Concat(apiEntity.Lines.SelectMany((line, index) => ValidateRequired(line, index)));

            if (IsForeignTransaction(apiEntity.ForeignCurrency))
            {
                results = results
                    .Concat(GeneralJournalLineValidator.ValidateForeignLines(apiEntity.Lines));
            }

            return results.ToArray();
        }

        private static Tuple<Contracts.GeneralJournalLine, IGeneralAccountingEventLine>[] PrepareForMapLines(
            Contracts.GeneralJournal apiEntity,
            IGeneralAccountingServiceLocalTax huxleyAggregateService,
            IGeneralAccountingEvent huxleyAggregate)
        {
            var apiLinesIds = apiEntity.Lines
                .Select(gjl => gjl.RowID);

            // ToList takes a copy before Clear; a deferred Where over huxleyAggregate.Lines would
            // otherwise run against the already-emptied collection.
            var linesToExclude  = huxleyAggregate.Lines
                .Where(evl => apiLinesIds.Contains(evl.Id))
                .ToList();

            huxleyAggregate.Lines.Clear();

            // GroupJoin followed by DefaultIfEmpty is a left outer join, so every request line
            // appears exactly once when RowIDs are distinct. Two request lines sharing a RowID
            // would both receive the same existing line object.
            return apiEntity.Lines
                .GroupJoin(linesToExclude, gjl => gjl.RowID, evl => evl.Id, (gjl, lj) => new { gjl, lj })
                .SelectMany(a => a.lj.DefaultIfEmpty(), (a, subEvl) =>
                    new Tuple<Contracts.GeneralJournalLine, IGeneralAccountingEventLine>(
                        a.gjl, subEvl ?? huxleyAggregateService.GetLine()))
                .ToArray();
        }

        /// <summary>
        /// Copies the header fields. DisplayID is trimmed, and a blank value becomes null.
        /// IsYearEndAdjustment drives the 13th-period flag.
        /// </summary>
        private void MapParent(Contracts.GeneralJournal apiEntity, IGeneralAccountingEvent huxleyAggregate)
        {
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.EventId = apiEntity.DisplayID.Maybe(a => a.Trim().NullIfWhiteSpace());
            huxleyAggregate.DateOccurred = apiEntity.DateOccurred;
            huxleyAggregate.Memo = apiEntity.Memo;
            huxleyAggregate.DateOccurredIs13Period = apiEntity.IsYearEndAdjustment;
            huxleyAggregate.CategoryId = _data.GetCategoryId();

            var foreignCurrency = apiEntity.ForeignCurrency;

            if (IsForeignTransaction(foreignCurrency))
            {
                huxleyAggregate.ForeignCurrencyId = foreignCurrency.RecordId;
                huxleyAggregate.ForeignCurrencyCode = foreignCurrency.Code;
                // An explicit request rate wins; otherwise the stored currency's
                // GlobalExchangeRate is used. Both can be null.
                huxleyAggregate.CurrencyExchangeRate = apiEntity.CurrencyExchangeRate ?? _data.GetCurrency()?.GlobalExchangeRate;
            }
            else
            {
                // Clearing all three fields means an update that moves a journal back to local
                // currency keeps no stale foreign values.
                huxleyAggregate.ForeignCurrencyId = null;
                huxleyAggregate.ForeignCurrencyCode = null;
                huxleyAggregate.CurrencyExchangeRate = null;
            }
        }

        /// <summary>
        /// Fills each paired event line and appends it to gae.Lines, which PrepareForMapLines
        /// emptied, so the aggregate ends up with exactly the request's lines in request order.
        /// Account and job UIDs are turned into internal ids through the memoized maps in _data.
        /// </summary>
        private void MapLines(
            Contracts.GeneralJournal generalJournal,
            IEnumerable<Tuple<Contracts.GeneralJournalLine, IGeneralAccountingEventLine>> linesMap,
            IGeneralAccountingEvent gae)
        {
            foreach (var (generalJournalLine, gaeLine) in linesMap)
            {
                // RowVersion is carried onto each line as ChangeCtr, as the header does.
                gaeLine.ChangeCtr = generalJournalLine.RowVersion.ToBytes();

                if (IsForeignTransaction(generalJournal.ForeignCurrency))
                {
                    MapAmountForeign(generalJournalLine, gaeLine);
                }
                else
                {
                    MapAmount(generalJournal, generalJournalLine, gaeLine);
                }

                gaeLine.IsCredit = generalJournalLine.IsCredit;
                gaeLine.Description = generalJournalLine.Memo;

                gaeLine.AccountId =
                    generalJournalLine.Account.Maybe(j => _data.GetAccountsMap().Map(j.UID));

                gaeLine.JobId = generalJournalLine.Job.Maybe(j => _data.GetJobsMap().Map(j.UID));

                gaeLine.UnitCount = generalJournalLine.UnitCount;
                gae.Lines.Add(gaeLine);
            }
        }

        /// <summary>
        /// Sets the local amount. When the journal is tax inclusive and the line's tax is
        /// overridden, the net amount is stored: Amount 110 with TaxAmount 10 gives 100. Otherwise
        /// Amount is copied unchanged. AmountForeign is cleared so a line switched to local keeps
        /// no foreign value.
        /// </summary>
        private static void MapAmount(
            Contracts.GeneralJournal generalJournal,
            Contracts.GeneralJournalLine generalJournalLine,
            IGeneralAccountingEventLine gaeLine)
        {
            if (generalJournal.IsTaxInclusive && generalJournalLine.IsOverriddenTaxAmount)
            {
                gaeLine.Amount.Value = generalJournalLine.Amount - generalJournalLine.TaxAmount;
            }
            else
            {
                gaeLine.Amount.Value = generalJournalLine.Amount;
            }
            gaeLine.AmountForeign = null;
        }

        /// <summary>
        /// Only AmountForeign is set here; Amount.Value is left as it was on the line.
        /// </summary>
        private static void MapAmountForeign(Contracts.GeneralJournalLine generalJournalLine,
            IGeneralAccountingEventLine gaeLine)
        {
            gaeLine.AmountForeign = generalJournalLine.AmountForeign;
        }

        /// <summary>
        /// A journal counts as foreign only when a currency is given and its code differs from the
        /// file's local code, so a journal naming the local currency is treated as local. The check
        /// compares the code that MultiCurrencyValidationCheck wrote back.
        /// </summary>
        private bool IsForeignTransaction(Contracts.CurrencyLink foreignCurrency)
        {
            return foreignCurrency != null &&
                   foreignCurrency.Code != _data.GetLocalCurrencyCode();
        }

        /// <summary>
        /// Picks the SetTaxLocally overload. For a tax-exclusive journal, or a local tax-inclusive
        /// journal with overridden tax, no amount is passed. For other tax-inclusive lines the
        /// gross amount is passed: AmountForeign (0 when null) for foreign journals, Amount
        /// otherwise.
        /// </summary>
        private void SetTax(
            IGeneralAccountingServiceLocalTax generalAccountingEventService,
            IGeneralAccountingEvent _event,
            ITaxCode taxCode,
            Contracts.GeneralJournal instance,
            Contracts.GeneralJournalLine line,
            int iLine,
            IDictionary<int, ITaxCode> taxCodes)
        {
            // Only IncludedInGSTReporting counts as included; every other reporting method passes
            // false.
            var includedInGstReporting = instance.GSTReportingMethod == Contracts.GSTReportingMethod.IncludedInGSTReporting;

            if (instance.IsTaxInclusive)
            {
                var isForeignTransaction = IsForeignTransaction(instance.ForeignCurrency);
                if (!isForeignTransaction && line.IsOverriddenTaxAmount)
                {
                    generalAccountingEventService.SetTaxLocally(_event, iLine, taxCode, includedInGstReporting, taxCodes);
                }
                else
                {
                    generalAccountingEventService.SetTaxLocally(_event, iLine, taxCode, includedInGstReporting, isForeignTransaction ? line.AmountForeign.GetValueOrDefault(0) : line.Amount, taxCodes);
                }
            }
            else
            {
                generalAccountingEventService.SetTaxLocally(_event, iLine, taxCode, includedInGstReporting, taxCodes);
            }
        }

        /// <summary>
        /// Applies tax line by line. iLine is the pair's position in linesMap, which is also its
        /// position in _event.Lines because MapLines appended the lines in that same order. A line
        /// without a tax code passes a null code.
        /// </summary>
        private void SetTaxOnLine(
            Contracts.GeneralJournal generalJournal, 
            IGeneralAccountingServiceLocalTax generalAccountingService, 
            Tuple<Contracts.GeneralJournalLine, IGeneralAccountingEventLine>[] linesMap, 
            IGeneralAccountingEvent _event,
            IDictionary<int, ITaxCode> taxCodes)
        {
            foreach (var lineMap in linesMap)
            {
                var apiLine = lineMap.Item1;
                var eventLine = lineMap.Item2;
                var taxCode = apiLine.TaxCode.Maybe(t => TaxCodeLookup.GetTaxCode(t.UID));

                SetTax(
                    generalAccountingService,
                    _event,
                    taxCode,
                    generalJournal,
                    apiLine,
                    Array.IndexOf(linesMap, lineMap),
                    taxCodes);

                //check and override tax amount for tax codes other than consolidated
                if (!IsForeignTransaction(generalJournal.ForeignCurrency) && taxCode != null && apiLine.IsOverriddenTaxAmount)
                {
                    // Runs after SetTax so that, for local lines with an overridden tax amount,
                    // the caller's TaxAmount replaces the amount SetTax just calculated.
                    OverrideTaxAmountForNonConsolidatedTaxCode(eventLine, taxCode, apiLine);
                }                
            }
        }

        /// <summary>
        /// Leaves the line alone when it has no tax transaction or no components, and throws
        /// NotSupportedException when there is more than one component. The single component takes
        /// the line's TaxAmount, with the sign flipped for the ConsolidatedTax code type: TaxAmount
        /// 10 becomes -10.
        /// </summary>
        private static void OverrideTaxAmountForNonConsolidatedTaxCode(IGeneralAccountingEventLine eventLine, ITaxCode taxCode, Contracts.GeneralJournalLine line)
        {
            if (eventLine.TaxTransaction == null || !eventLine.TaxTransaction.Component.Any())
            {
                return;
            }
            var taxTransactionComponentArray = eventLine.TaxTransaction.Component.ToArray();
            if (taxTransactionComponentArray.Count() > 1)
            {
                throw new NotSupportedException("OverrideTaxAmount on consolidated tax codes is not supported yet.");
            }

            taxTransactionComponentArray.First().Amount.Value = taxCode.CodeType == TaxCodeType.ConsolidatedTax ? line.TaxAmount * -1 : line.TaxAmount;
        }

        /// <summary>
        /// Runs only when the request names a foreign currency. The file must pass
        /// ValidateNonMultiCurrencyFile, and the currency is then fetched by UID. Its UID, its code
        /// and the request's exchange rate are checked in one chain, and a non-null result is
        /// thrown as a ValidationException. Afterwards the request's currency code is replaced with
        /// the stored one.
        /// </summary>
        private void MultiCurrencyValidationCheck(ApiCompanyFile apiCompanyFile, Contracts.GeneralJournal apiEntity)
        {
            var foreignCurrency = apiEntity.ForeignCurrency;
            if (foreignCurrency != null)
            {
                MultVal.ValidateNonMultiCurrencyFile(apiCompanyFile);

                // The adapter is disposed once the currency has been fetched and checked.
                using (var apiAdapter = new ApiAdapter(apiCompanyFile))
                {
                    var query = CurrencyLookup.GetPrimaryKeyQuery(foreignCurrency.UID.ToString());
                    var currency = apiAdapter.FetchQuery(query)
                        .FirstOrDefault();

                    var validationResult = new ValidationChain()
                        .AddValidation(() => ForeignCurrencyValidator.ValidateGuid(currency, foreignCurrency.UID, "ForeignCurrency.UID"))
                        .AddValidation(() => ForeignCurrencyValidator.ValidateCode(currency, foreignCurrency.Code, "ForeignCurrency.Code"))
                        .AddValidation(() => ForeignCurrencyValidator.ValidateExchangeRate(apiEntity.CurrencyExchangeRate, "CurrencyExchangeRate"))
                        .Validate();

                    if (validationResult != null)
                    {
                        throw new ValidationException(new[] { validationResult });
                    }

                    // RecordId is copied only for a currency that differs from the local one. For
                    // the local currency just the code is normalised, and IsForeignTransaction
                    // then treats the journal as local.
                    if (currency.Code != apiCompanyFile.LocalCurrencyCode)
                    {
                        foreignCurrency.Code = currency.Code;
                        foreignCurrency.RecordId = currency.RecordId.Value;
                    }
                    else
                    {
                        foreignCurrency.Code = currency.Code;                        
                    }
                }
            }
        }

        /// <summary>
        /// Per-request lookup holder. The distinct job and account UIDs are collected from the
        /// lines in the constructor. Every SurrogateKeyHelper query sits inside a delegate passed
        /// to Extensions.Memoize instead of being run in the constructor.
        /// </summary>
        private class DependantData
        {
            public Func<int?> GetCategoryId { get; private set; }

            public Func<IDictionary<Guid, ILookup>> GetAccountsMap { get; private set; }

            public Func<IDictionary<Guid, ILookup>> GetJobsMap { get; private set; }

            public Func<CurrencyDto> GetCurrency { get; private set; }

            public Func<string> GetLocalCurrencyCode { get; private set; }

            public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext, Contracts.GeneralJournal apiEntity)
            {
                // Distinct sends a job UID that several lines reuse to the batch lookup only once.
                var jobs = apiEntity.Lines
                    .Where(t => t.Job != null)
                    .Select(t => t.Job.UID)
                    .Distinct()
                    .ToArray();

                // Collects distinct account UIDs the same way, for one batched account key lookup.
                var accounts = apiEntity.Lines
                    .Where(t => t.Account != null)
                    .Select(t => t.Account.UID)
                    .Distinct()
                    .ToArray();

                // A journal without a category yields no category id, through Maybe.
                GetCategoryId = Extensions.Memoize<int?>(
                    () => apiEntity.Category.Maybe(c => commandContext.SurrogateKeyHelper.GetCategoryId(companyFile, c.UID)));

                GetJobsMap = Extensions.Memoize<IDictionary<Guid, ILookup>>(
                    () => commandContext.SurrogateKeyHelper.GetJobsKeysMap(companyFile, jobs));

                GetAccountsMap = Extensions.Memoize<IDictionary<Guid, ILookup>>(
                    () => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile, accounts));

                // Looked up only when MapParent needs a fallback exchange rate; a journal without
                // a foreign currency yields no currency.
                GetCurrency = Extensions.Memoize<CurrencyDto>(
                    () => apiEntity.ForeignCurrency.Maybe(s => commandContext.SurrogateKeyHelper.GetCurrencyByUid(companyFile, s.UID)));

                // Supplies the code IsForeignTransaction compares against to classify the journal.
                GetLocalCurrencyCode = Extensions.Memoize<string>(
                    () => companyFile.LocalCurrencyCode);
            }
        }
    }
}
