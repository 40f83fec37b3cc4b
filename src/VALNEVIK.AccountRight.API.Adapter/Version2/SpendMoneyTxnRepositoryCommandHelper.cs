/*
 * Turns an API spend-money transaction into a cash payment event aggregate and saves it through a
 * spend-money container service, for both inserts and updates. Insert and update each reject
 * foreign currency and obtain a new or stored aggregate. Both then hand off to ProcessContainer,
 * which maps the request onto the aggregate, submits the container and re-reads the saved entity
 * by its surrogate key. Mapping first builds a DependantData whose lazy lookups are shared by
 * Validate and the mapping steps, and it throws if any validation result is produced. Header
 * fields are set before lines, and tax is applied per line only after every line has been added
 * back to the aggregate.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Services.API.Entities;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
using TaxCalculationType = VALNEVIK.AccountRight.API.Version2.Contracts.TaxCalculationType;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Command helper for spend money. The base class calls InsertInternal or UpdateInternal, and
    /// both converge on ProcessContainer, so mapping and validation rules are identical for create
    /// and edit.
    /// </summary>
    public class
        SpendMoneyTxnRepositoryCommandHelper : CommandHelperBase2<ICashPaymentEvent, Contracts.SpendMoneyTxn,
            ICashPaymentService, ICommandContext>
    {
        public SpendMoneyTxnRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// A foreign currency on the request is refused before any service or aggregate is created,
        /// because cash-based events cannot carry one.
        /// </summary>
        protected override Contracts.SpendMoneyTxn InsertInternal(IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile, Contracts.SpendMoneyTxn apiEntity, OperationContext context,
            System.Func<IApiCompanyFile, string, Contracts.SpendMoneyTxn> getEntityFromSurrogateKeyFunc,
            System.Func<ICashPaymentService, ICashPaymentEvent> newItemFactory = null, params object[] args)
        {
            if (apiEntity.ForeignCurrency != null)
            {
                var foreignCurrencyClass = ValidationErrorCodes.ForeignCurrencyWithCashBasedEventsNotSupported;
                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError((int) foreignCurrencyClass, null,
                        foreignCurrencyClass.ToMessage(), nameof(apiEntity.ForeignCurrency),
                        Severity.Error, ((int) foreignCurrencyClass).ToString(), "400"))
                });
            }

            // When the caller passes no factory, the service's GetNewItem supplies the blank
            // aggregate; a supplied factory receives the same freshly created service instead.
            var huxleyAggregate = (newItemFactory ?? (a => a.GetNewItem()))(apiCompanyFile.CreateService<ICashPaymentService>());

            return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc,
                huxleyAggregate);
        }

        /// <summary>
        /// The checks run in a fixed order: a missing transaction gives a not-found error first; a
        /// stored foreign-currency transaction gives method-not-allowed; only then is a foreign
        /// currency on the request rejected as a validation error.
        /// </summary>
        protected override Contracts.SpendMoneyTxn UpdateInternal(IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile, Contracts.SpendMoneyTxn apiEntity, OperationContext context, int primaryKey,
            System.Func<IApiCompanyFile, string, Contracts.SpendMoneyTxn> getEntityFromSurrogateKeyFunc,
            params object[] args)
        {
            var huxleyCashPaymentService = apiCompanyFile.CreateService<ICashPaymentService>();
            // ProfileOperation wraps the fetch and labels it "UpdateInternal=>GetItemById"; the
            // aggregate it returns is mutated in place by the mapping.
            var existingAggregate = ProfileOperation(() => huxleyCashPaymentService.GetItemById(primaryKey),
                nameof(UpdateInternal) + "=>" + nameof(huxleyCashPaymentService.GetItemById));

            if (existingAggregate == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.TransactionNotFound);
            }

            if (existingAggregate.ForeignCurrencyId != null)
            {
                throw new MethodNotAllowedException(
                    MethodNotAllowedErrorCode.ForeignCurrencyTransactionCannotBeUpdated);
            }

            if (apiEntity.ForeignCurrency != null)
            {
                var foreignCurrencyClass = ValidationErrorCodes.ForeignCurrencyCannotBeAddedToExistingTransaction;
                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError((int) foreignCurrencyClass, null,
                        foreignCurrencyClass.ToMessage(), nameof(apiEntity.ForeignCurrency),
                        Severity.Error, ((int) foreignCurrencyClass).ToString(), "400"))
                });
            }

            return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc,
                existingAggregate);
        }

        /// <summary>
        /// Shared save path for insert and update: map into the aggregate, submit it in a
        /// container, then reload the stored result so the caller sees the saved state rather than
        /// the submitted request.
        /// </summary>
        private Contracts.SpendMoneyTxn ProcessContainer(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile,
           Contracts.SpendMoneyTxn apiEntity, OperationContext context,
            System.Func<IApiCompanyFile, string, Contracts.SpendMoneyTxn> getEntityFromSurrogateKeyFunc,
           ICashPaymentEvent existingAggregate)
        {

            // Mapping, and therefore validation, runs inside the initializer, so a
            // ValidationException escapes before the container service is even created.
            var container = new SpendMoneyContainer
            {
                CashPaymentEvent = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate, null), nameof(ProcessContainer) + "=>" + nameof(MapApiEntityToHuxleyAggregate))

            };
            ISpendMoneyContainerService containerService = apiCompanyFile.CreateService<ISpendMoneyContainerService>();
            int? updatedId = null;
            string eventId = null;
            Guid? updateUid = null;
            System.Guid savedLifecycleUid = System.Guid.Empty;
            // The request's WarningsAsErrors flag is passed through to the container service. Of
            // the four out values, only updatedId is read afterwards.
            ProfileOperation(() => containerService.ProcessContainer(container, context.WarningsAsErrors, out updatedId, out eventId,
                out updateUid, out savedLifecycleUid), nameof(ProcessContainer) + "=>" + nameof(ProcessContainer));

            if (!updatedId.HasValue)
            {
                throw new System.NotImplementedException();
            }

            // The saved integer id is turned into the business event UID, and the caller-supplied
            // function reloads the API entity by that UID's string form.
            var surrogateKey = CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, updatedId.Value);
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()), nameof(ProcessContainer) + "=>" + nameof(getEntityFromSurrogateKeyFunc));
        }

        /// <summary>
        /// Returns every validation problem at once rather than stopping at the first, except for
        /// the non-editable case, which returns a single result immediately.
        /// </summary>
        private ValidationResult[] Validate(DependantData dependantData, Contracts.SpendMoneyTxn spendMoney,
            ICashPaymentEvent huxleyAggregate)
        {
            // IsNew false means an existing transaction is being edited, which the company
            // preference ChangeableTransactions must allow.
            if (!huxleyAggregate.IsNew &&
                !dependantData.CompanyPreferences.Value.ChangeableTransactions)
            {
                return new[] { new ValidationResult(ValidationErrorCodes.TransactionNotEditable, null) };
            }

            // These paths tie each error to the JSON location of the offending field in the
            // request.
            var contactPath = JSonPath.PathFor<Contracts.SpendMoneyTxn, System.Guid>(sm => sm.Contact.UID);
            var linesPath = JSonPath.PathFor<Contracts.SpendMoneyTxn, IEnumerable<SpendMoneyTxnLine>>(sm => sm.Lines);
            // Builds a per-line path: for index 2 the prefix is the lines path followed by "[2]",
            // which is then combined with the field's own sub-path.
            string lineFullPath(int index, string subPath) =>
                JSonPath.PathCombine(string.Format("{0}[{1}]", linesPath, index), subPath);

            // Header-level checks come first, then per-line checks run only when Lines is not
            // null. The duplicate-account check receives the whole line list on every iteration,
            // but reports it at the current line's account path.
            return PayFromAccountValidator.Validate(spendMoney, dependantData.ElectronicPaymentsAccountId,
                                    dependantData.AccountsKeysMap,
                                    JSonPath.PathFor<Contracts.SpendMoneyTxn, AccountLink>(sm => sm.Account))
                .Concat(ContactValidator.ValidateNonNullCardExists(spendMoney.Contact, g => dependantData.GetContact()?.CardRecordId, contactPath))
                .Concat(SpendMoneyTxnValidator.ValidateContactIsNotNullWhenAccountIsElectronicPayment(
                    spendMoney, dependantData.ElectronicPaymentsAccountId, dependantData.AccountsKeysMap, contactPath))
                .Concat(CategoryValidator.ValidateNonNullCategoryExists(spendMoney.Category, dependantData.CategoriesKeysMap,
                    JSonPath.PathFor<Contracts.SpendMoneyTxn, Guid>(sm => sm.Category.UID)))
                .Concat(HuxleyMappingValidator.ValidateNonDuplicateRowIds(spendMoney.Lines,
                    JSonPath.PathFor<Contracts.SpendMoneyTxn, IEnumerable<SpendMoneyTxnLine>>(r => r.Lines)))
                .Concat(spendMoney.Lines == null ? Enumerable.Empty<ValidationResult>() :
                    spendMoney.Lines.SelectMany((ln, index) =>
                        CashPaymentLineValidator.ValidateNonNullAccountExists(ln.Account,
                            dependantData.AccountsKeysMap,
                            lineFullPath(index, JSonPath.PathFor<SpendMoneyTxnLine, AccountLink>(r => r.Account)))
                        .Concat(CashPaymentLineValidator.ValidateNonDuplicateAccountExists(spendMoney.Lines,
                            lineFullPath(index, JSonPath.PathFor<SpendMoneyTxnLine, AccountLink>(r => r.Account))))
                        .Concat(LineWithJobValidator.ValidateExistingJobLink(ln.Job,
                            dependantData.JobsKeysMap,
                            lineFullPath(index, JSonPath.PathFor<SpendMoneyTxnLine, JobLink>(r => r.Job))))
                        .Concat(TaxCodeValidator.ValidateNonNullTaxCodeExists(ln.TaxCode,
                            dependantData.TaxCodeKeysMap,
                            lineFullPath(index, JSonPath.PathFor<SpendMoneyTxnLine, TaxCodeLink>(r => r.TaxCode))))))
                .ToArray();
        }

        /// <summary>
        /// Maps one specific validation code to a date-conflict warning placed on the Date field;
        /// every other code falls through to the base translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, Contracts.SpendMoneyTxn entity)
        {
            // "The date on a cash based EFT transaction must be the same date as the current bank lock date of the selected account."
            if ((int)result.Code == 4232)
            {
                return new ValidationResult(ValidationErrorCodes.TransactionDateConflictWithBankLockDate, JSonPath.PathFor<Contracts.SpendMoneyTxn, DateTime>(sm => sm.Date), Severity.Warning);
            }

            return base.TranslateHuxleyValidation(result, entity);
        }

        /// <summary>
        /// Validates the request, then copies header fields, lines and tax onto the given aggregate
        /// and returns that same instance.
        /// </summary>
        public override ICashPaymentEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile,
            Contracts.SpendMoneyTxn apiEntity, ICashPaymentEvent huxleyAggregate, params object[] args)
        {
            // Built fresh for each mapping; its lookups are lazy, so a service call happens only
            // when a validator or mapping step first reads that value.
            var dependantData = new DependantData(apiCompanyFile, CommandContext, apiEntity);

            // Validation runs before any aggregate field is written, so a rejected request leaves
            // the aggregate as it was.
            var validationResult = Validate(dependantData, apiEntity, huxleyAggregate);
            if (validationResult.Any())
            {
                throw new ValidationException(validationResult);
            }

            #region Map Header(Document) fields

            // Map timestamp/row_version
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();

            huxleyAggregate.EventId = apiEntity.PaymentNumber.Maybe(a => a.Trim().NullIfWhiteSpace(), null);
            huxleyAggregate.DateOccurred = apiEntity.Date;
            huxleyAggregate.Memo = apiEntity.Memo;
            huxleyAggregate.ChequeAlreadyPrinted = apiEntity.ChequePrinted;

            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();

            huxleyAggregate.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] =
                    new PropertyObject(apiEntity.IsTaxInclusive);
            huxleyAggregate.Properties[EventPropertyKeys.CreatedByScreen] = new PropertyObject(22);

            // For ElectronicPayment the company's electronic payments account is used; otherwise
            // the header account's UID is looked up in the key map. Both rely on Validate having
            // already checked the pay-from account.
            huxleyAggregate.AccountId = apiEntity.PayFrom == PayFrom.ElectronicPayment
                ? dependantData.ElectronicPaymentsAccountId.Value
                : dependantData.AccountsKeysMap.Value[apiEntity.Account.UID].Id;
            huxleyAggregate.CategoryId = apiEntity.Category.Maybe(cat => (int?)dependantData.CategoriesKeysMap.Value[cat.UID].Id);

            // GetContact is the delegate created in DependantData; validation has already called
            // it once for the card check.
            var card = dependantData.GetContact();

            huxleyAggregate.CardId = card.Maybe(t => (int?)t.CardRecordId);

            // The payee address is only mapped when a card was found.
            MapPayeeAddress(apiEntity, huxleyAggregate, card);

            var service = apiCompanyFile.CreateService<ICashPaymentService>();
            // Receives the AccountId that was just assigned above, so any automatic Australian
            // statement text uses the next event id for that account.
            MapElectronicPaymentDetails(apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregate.AccountId, card,
                service);

            #endregion Map Header(Document) fields

            #region Map Details (Lines) fields

            var cashPaymentServiceLocalTax = apiCompanyFile.CreateService<ICashPaymentServiceLocalTax>();
            // The local-tax service is passed in as the service that creates new lines and is
            // later used for tax, so lines and tax come from the same service instance.
            var checkGjLinesToMap = PrepareForMapLines(apiEntity, cashPaymentServiceLocalTax, huxleyAggregate);

            // Lines are written and re-added in request order.
            MapLines(dependantData, checkGjLinesToMap, huxleyAggregate);

            #endregion Map Details (Lines) fields

            #region Set TaxCodes after all Lines are mapped

            // Tax must come after MapLines because SetTaxLocally addresses lines by index in the
            // aggregate's Lines, which match only once every line has been re-added in request
            // order.
            SetTaxOnLine(apiEntity, cashPaymentServiceLocalTax, checkGjLinesToMap, huxleyAggregate, dependantData);

            #endregion Set TaxCodes after all Lines are mapped

            return huxleyAggregate;
        }

        protected override Guid? GetUidFromAggregate(ICashPaymentEvent huxleyAggregate)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Copies each request line onto its paired event line, whether reused or new, then appends
        /// it to the aggregate, whose Lines were cleared in PrepareForMapLines.
        /// </summary>
        private void MapLines(DependantData dependantData, Tuple<Contracts.SpendMoneyTxnLine, ICashPaymentEventLine>[] linesMap,
            ICashPaymentEvent gae)
        {
            foreach (var lt in linesMap)
            {
                var gjLine = lt.Item1;
                var lineToModify = lt.Item2;

                // The line's row version is carried over in the same way as the header's.
                lineToModify.ChangeCtr = gjLine.RowVersion.ToBytes();

                lineToModify.Amount.Value = gjLine.Amount;
                lineToModify.Description = gjLine.Memo;
                // Account and job UIDs are converted to internal ids through the key maps that
                // Validate checked.
                lineToModify.AccountId = gjLine.Account.Maybe(acct => (int?)dependantData.AccountsKeysMap.Value[acct.UID].Id);
                lineToModify.JobId = gjLine.Job.Maybe(job => (int?)dependantData.JobsKeysMap.Value[job.UID].Id);
                lineToModify.UnitCount = gjLine.UnitCount;
                // Add order defines each line's index, which SetTaxOnLine later relies on.
                gae.Lines.Add(lineToModify);
            }
        }

        /// <summary>
        /// Applies each line's tax code through the local-tax service, addressing the event's lines
        /// by position.
        /// </summary>
        private static void SetTaxOnLine(Contracts.SpendMoneyTxn spendMoneyTxn,
            ICashPaymentServiceLocalTax cashPaymentService,
            Tuple<Contracts.SpendMoneyTxnLine, ICashPaymentEventLine>[] linesMap, ICashPaymentEvent _event, DependantData dependantData)
        {
            foreach (var lt in linesMap)
            {
                var estimateLine = lt.Item1;

                // Finds the tax code by scanning the map's values for a matching UID; no match
                // gives null, and SingleOrDefault throws if two codes share the UID.
                var taxCode = estimateLine.TaxCode.Maybe(tc =>
                        (ISAPITaxCode)dependantData.TaxCodeKeysMap.Value.Values.Cast<ISAPITaxCode>().SingleOrDefault(
                            t => t.UID == tc.UID));

                // The pair's position in linesMap equals the line's position in the event's Lines;
                // with three lines the indexes are 0, 1 and 2.
                var index = Array.IndexOf(linesMap, lt);
                // Tax-inclusive transactions pass the entered line amount to the service; the
                // exclusive overload takes no amount.
                if (spendMoneyTxn.IsTaxInclusive)
                {
                    cashPaymentService.SetTaxLocally(_event, index, taxCode, estimateLine.Amount,
                                      dependantData.TaxCodeKeysMap.Value);
                }
                else
                {
                    cashPaymentService.SetTaxLocally(_event, index, taxCode,
                                      dependantData.TaxCodeKeysMap.Value);

                }
            }
        }

        /// <summary>
        /// Pairs each request line with the stored event line whose Id equals its RowID, or with a
        /// fresh line from the service, and empties the aggregate's Lines so MapLines can rebuild
        /// them.
        /// </summary>
        private static Tuple<Contracts.SpendMoneyTxnLine, ICashPaymentEventLine>[] PrepareForMapLines(
            Contracts.SpendMoneyTxn apiEntity, ICashPaymentService huxleyAggregateService, ICashPaymentEvent huxleyAggregate)
        {

            // A null Lines list removes every existing line and yields no pairs.
            if (apiEntity.Lines == null)
            {
                huxleyAggregate.Lines.Clear();
                return new Tuple<Contracts.SpendMoneyTxnLine, ICashPaymentEventLine>[0];
            }

            var spendMoneyApiEntityLinesKeys = huxleyAggregate.Lines.Where(evl => apiEntity.Lines.Select(gjl => gjl.RowID).Contains(evl.Id)).ToList();

            // Clearing is needed so that re-adding the kept lines in MapLines does not duplicate
            // them.
            huxleyAggregate.Lines.Clear();

            // A left join, so every request line yields one pair; Validate has already rejected
            // duplicate RowIDs, which would otherwise pair one stored line twice.
            return (from gjl in apiEntity.Lines
                    join subEvl in spendMoneyApiEntityLinesKeys on gjl.RowID equals subEvl.Id into lines
                    from subEvl in lines.DefaultIfEmpty()
                    select new Tuple<Contracts.SpendMoneyTxnLine, ICashPaymentEventLine>(gjl,
                        (ICashPaymentEventLine)(subEvl ?? huxleyAggregateService.GetNewLine()))).ToArray();
        }

        /// <summary>
        /// Fills the statement fields used for electronic payments; the compliance region decides
        /// which fields are filled and what the fallbacks are.
        /// </summary>
        private static void MapElectronicPaymentDetails(ApiCompanyFile apiCompanyFile, Contracts.SpendMoneyTxn apiEntity,
            ICashPaymentEvent huxleyAggregate, int? accountId, CardDetailsDto card,
            ICashPaymentService cashPaymentEventService)
        {
            var complianceRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile);

            // The delegate supplies Text01 when the request field does not: first the card's
            // statement particulars, then, for Australia with an account, the automatic statement
            // text plus that account's next event id, otherwise null.
            huxleyAggregate.Text01 = OptionalFieldExtensions.GetValueOrDefaultOrBlank(apiEntity.StatementParticulars, () =>
            {
                if (!string.IsNullOrEmpty(card.Maybe(t => t.StatementParticulars)))
                {
                    return card.StatementParticulars;
                }

                return complianceRegion == ComplianceRegion.Australia && accountId != null
                    ? Languages.SpendMoney_AutoStatementText + " " +
                      cashPaymentEventService.GetNextEventId(accountId.Value)
                    : (string)null;
            });

            // Only New Zealand files get statement code and reference, each falling back to the
            // card's value.
            if (complianceRegion == ComplianceRegion.NewZealand)
            {
                huxleyAggregate.Text02 = OptionalFieldExtensions.GetValueOrDefaultOrBlank(apiEntity.StatementCode, () => card.Maybe(t => t.StatementCode));
                huxleyAggregate.Text03 = OptionalFieldExtensions.GetValueOrDefaultOrBlank(apiEntity.StatementReference, () => card.Maybe(t => t.StatementReference));
            }
        }

        private static void MapPayeeAddress(Contracts.SpendMoneyTxn apiEntity, ICashPaymentEvent huxleyAggregate,
            CardDetailsDto card)
        {
            // Without a card the Address field is left unchanged, even if the request supplied
            // one.
            if (card == null)
            {
                return;
            }
            // The fallback builds the address from the card when the request field does not supply
            // it.
            huxleyAggregate.Address = OptionalFieldExtensions.GetValueOrDefaultOrBlank(apiEntity.PayeeAddress, () =>
            {
                // Both parts missing gives null rather than an empty string.
                if (card.CardFormattedName == null && card.FormattedAddress1 == null)
                {
                    return null;
                }

                // The formatted name goes on its own line above the first address line; for name
                // "A" and address "B" the result is "A", a line break, then "B".
                var sb = new StringBuilder();
                card.CardFormattedName.Do(t => sb.AppendLine(t));
                sb.Append(card.FormattedAddress1);
                return sb.ToString();
            });
        }

        /// <summary>
        /// Gathers every lookup that validation and mapping need for one request. Each value is
        /// wrapped so it is fetched at most once and only if read.
        /// </summary>
        private class DependantData
        {
            public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext,
                Contracts.SpendMoneyTxn spendMoney)
            {
                SetCompanyPreferences(companyFile);

                // A null Lines list is treated as empty, so the key maps are built from zero
                // lines.
                var lines = (spendMoney.Lines ?? Enumerable.Empty<SpendMoneyTxnLine>()).ToArray();

                SetAccountsKeyMap(companyFile, commandContext, spendMoney, lines);

                SetJobsKeyMap(companyFile, commandContext, lines);

                SetTaxCodeKeysMap(companyFile);

                SetCategoriesKeysMap(companyFile, commandContext, spendMoney);

                // Read by the pay-from validation and by the AccountId mapping when paying
                // electronically.
                ElectronicPaymentsAccountId = new Lazy<int?>(
                                () => commandContext.DefaultAccountHelper.GetElectronicPaymentsAccountId(companyFile));

                // Looks up the contact's card by UID and DisplayID, passing CardType.Customer; a
                // request with no contact gives null.
                GetContact = Extensions.Memoize(()=>spendMoney.Contact.Maybe(c => commandContext.SurrogateKeyHelper.GetCardDetails(companyFile, c.UID, c.DisplayID ,Huxley.API.Entities.CardType.Customer )));
            }

            private void SetCompanyPreferences(ApiCompanyFile companyFile)
            {
                var companyPreferenceService = companyFile.CreateService<ICompanyPreferencesService>();
                // Preferences are only fetched when Validate sees an existing aggregate.
                CompanyPreferences = new Lazy<ISAPICompanyPreferences>(
                    () => (ISAPICompanyPreferences)companyPreferenceService.GetPreferences());
            }

            private void SetCategoriesKeysMap(ApiCompanyFile companyFile, ICommandContext commandContext,
                Contracts.SpendMoneyTxn spendMoney)
            {
                var categoryUid = spendMoney.Category?.UID;

                // No category on the request gives an empty map without calling the surrogate key
                // helper.
                CategoriesKeysMap = new Lazy<IDictionary<Guid, ILookup>>(() => categoryUid == null
                                ? new Dictionary<Guid, ILookup>()
                                : commandContext.SurrogateKeyHelper.GetCategoriesKeysMap(companyFile, categoryUid.Value));
            }

            private void SetTaxCodeKeysMap(ApiCompanyFile companyFile)
            {
                // Unlike the other maps, this one is keyed by int and holds the company's tax
                // codes from TaxCodeLookup rather than only those the request uses.
                TaxCodeKeysMap =
                    new Lazy<IDictionary<int, ITaxCode>>(() => new TaxCodeLookup(companyFile).TaxCodes);
            }

            private void SetJobsKeyMap(ApiCompanyFile companyFile, ICommandContext commandContext,
               SpendMoneyTxnLine[] lines)
            {
                // Distinct, so a job used on several lines is requested once.
                var jobUids = lines.Where(t => t.Job != null).Select(t => t.Job.UID).Distinct().ToArray();

                JobsKeysMap = new Lazy<IDictionary<Guid, ILookup>>(() => !jobUids.Any()
                                ? new Dictionary<Guid, ILookup>()
                                : commandContext.SurrogateKeyHelper.GetJobsKeysMap(companyFile, jobUids));
            }

            private void SetAccountsKeyMap(ApiCompanyFile companyFile, ICommandContext commandContext,
               Contracts.SpendMoneyTxn spendMoney, IEnumerable<SpendMoneyTxnLine> lines)
            {
                var accountUids = new List<Guid>();
                if (spendMoney.Account != null)
                {
                    accountUids.Add(spendMoney.Account.UID);
                }


                // Header and line accounts share one map; with header account A and lines A and B,
                // the helper is asked for A and B once each.
                accountUids.AddRange(lines.Where(t => t.Account != null).Select(t => t.Account.UID));

                // Requests with no accounts anywhere get an empty map and skip the helper call.
                AccountsKeysMap =
                    new Lazy<IDictionary<Guid, ILookup>>(
                        () => !accountUids.Any()
                            ? new Dictionary<Guid, ILookup>()
                            : commandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile,
                                accountUids.Distinct().ToArray()));
            }

            public Lazy<IDictionary<Guid, ILookup>> AccountsKeysMap { get; private set; }

            public Lazy<IDictionary<Guid, ILookup>> JobsKeysMap { get; private set; }

            public Lazy<IDictionary<Guid, ILookup>> CategoriesKeysMap { get; private set; }

            public Lazy<IDictionary<int, ITaxCode>> TaxCodeKeysMap { get; private set; }

            public Lazy<int?> ElectronicPaymentsAccountId { get; private set; }

            public Lazy<ISAPICompanyPreferences> CompanyPreferences { get; private set; }

            /// <summary>
            /// A delegate rather than a Lazy; the Memoize wrapper is what serves repeated calls
            /// from validation and mapping.
            /// </summary>
            public Func<CardDetailsDto> GetContact { get; private set; }
        }
    }
}
