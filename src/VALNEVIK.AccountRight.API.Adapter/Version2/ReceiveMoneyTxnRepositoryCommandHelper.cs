/*
 * Turns receive-money API entities into cash receipt aggregates and saves them through a
 * receive-money container service. Insert and update first reject foreign currency data, then
 * obtain a new or existing aggregate and pass it to ProcessContainer. ProcessContainer loads
 * company preferences lazily, maps the entity onto the aggregate, processes the container and
 * reloads the saved entity by its surrogate key. Validate, PrepareForMapLines, MapLines and
 * SetTaxOnLine work on that mapping step, and Validate reads the CompanyPreferences state that
 * ProcessContainer sets beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Services.API.Entities;
using JSonPath = VALNEVIK.AccountRight.API.Core.Domain.Validation.JSonPath;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class ReceiveMoneyTxnRepositoryCommandHelper :
        CommandHelperBase2<ICashReceiptEvent, ReceiveMoneyTxn, ICashReceiptService, ICommandContext>
    {
        public ReceiveMoneyTxnRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Replaced on every ProcessContainer call and null before the first one, so Validate,
        /// which reads Value, needs ProcessContainer to have run first.
        /// </summary>
        public Lazy<ISAPICompanyPreferences> CompanyPreferences { private set; get; }

        private void SetCompanyPreferences(ApiCompanyFile companyFile)
        {
            var companyPreferenceService = companyFile.CreateService<ICompanyPreferencesService>();
            // The service is created now, but GetPreferences runs only on the first read of Value,
            // and its result is reused for later reads in the same call.
            CompanyPreferences = new Lazy<ISAPICompanyPreferences>(() => (ISAPICompanyPreferences)companyPreferenceService.GetPreferences());
        }

        protected override ReceiveMoneyTxn InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, ReceiveMoneyTxn apiEntity, OperationContext context
            , Func<IApiCompanyFile, string, ReceiveMoneyTxn> getEntityFromSurrogateKeyFunc, Func<ICashReceiptService, ICashReceiptEvent> newItemFactory = null, params object[] args)
        {
            // Insert refuses any ForeignCurrency value; the error names that field and uses the
            // numeric code as its help link.
            if (apiEntity.ForeignCurrency != null)
            {
                const ValidationErrorCodes code = ValidationErrorCodes.ExporterRelatedFieldsNotAllowed;
                throw new ValidationException(
                    new ValidationResult(Error.CreateError((int)code,
                        message: code.ToMessage(),
                        field: "ForeignCurrency",
                        helpLink: ((int)code).ToString())));
            }
            // With no factory supplied, the default asks the cash receipt service for a fresh
            // aggregate.
            var aggregate = (newItemFactory ?? (a => a.GetNewItem()))(apiCompanyFile.CreateService<ICashReceiptService>());
            return ProcessContainer(apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, aggregate);
        }

        protected override ReceiveMoneyTxn UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, ReceiveMoneyTxn apiEntity, OperationContext context
            , int primaryKey, Func<IApiCompanyFile, string, ReceiveMoneyTxn> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            var cashPaymentService = apiCompanyFile.CreateService<ICashReceiptService>();
            // The lookup is wrapped in ProfileOperation with a label naming the call site, as the
            // other service calls here are.
            var existingAggregate = ProfileOperation(() => cashPaymentService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");

            // Checks run in a fixed order: a missing id fails first, then an already exported
            // aggregate, then a payload carrying ForeignCurrency. So an exported transaction
            // reports CannotModifyExportedTransaction even when the payload also has a currency.
            if (existingAggregate == null)
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.IdDoesNotExist);
            if (existingAggregate.ForeignCurrencyId.HasValue)
            {
                throw new MethodNotAllowedException(MethodNotAllowedErrorCode.CannotModifyExportedTransaction);
            }
            if (apiEntity.ForeignCurrency != null)
            {
                const ValidationErrorCodes code = ValidationErrorCodes.ExporterRelatedFieldsNotUpdatable;
                throw new ValidationException(
                    new ValidationResult(Error.CreateError(
                        code: (int)code,
                        message: code.ToMessage(),
                        field: "ForeignCurrency",
                        helpLink: ((int)code).ToString())));
            }

            return ProcessContainer(apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, existingAggregate);
        }

        private ReceiveMoneyTxn ProcessContainer(ApiCompanyFile apiCompanyFile,
            ReceiveMoneyTxn apiEntity,
            OperationContext context,
            Func<IApiCompanyFile, string, ReceiveMoneyTxn> getEntityFromSurrogateKeyFunc,
            ICashReceiptEvent existingAggregate)
        {
            // Must come before mapping, because Validate reads CompanyPreferences.Value.
            SetCompanyPreferences(apiCompanyFile);

            var containerService =
                apiCompanyFile.CreateService<IReceiveMoneyContainerService>();

            var container = new ReceiveMoneyContainer
            {
                CashReceiptEvent =
                    ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate), "ProcessContainer=>MapApiEntityToHuxleyAggregate")
            };

            int? updatedId = null;
            string eventId;
            // WarningsAsErrors from the operation context is passed straight through, and the
            // saved business event id comes back through updatedId.
            ProfileOperation(() => containerService.ProcessContainer(container, context.WarningsAsErrors, out updatedId, out eventId), "ProcessContainer=>ProcessContainer");
            // Without an id there is nothing to reload, so the call fails instead of returning
            // null.
            if (!updatedId.HasValue)
                throw new HuxleyDataNotFoundException();

            // The integer id is turned into the business event UID, and the entity is re-read
            // through that key, so the caller gets the stored state rather than the input.
            var surrogateKey = CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, updatedId.Value);
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(apiCompanyFile, surrogateKey.ToString()), "ProcessContainer=>getEntityFromSurrogateKeyFunc");
        }

        private ValidationResult[] Validate(IReceiveMoneyTxnDataContext context,
            ReceiveMoneyTxn entity,
            ICashReceiptEvent aggregate)
        {
            // When the company does not allow changeable transactions, any aggregate that is not
            // new is rejected before field validation. New aggregates pass this check.
            if (!CompanyPreferences.Value.ChangeableTransactions && aggregate.IsNew == false)
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.TransactionsNotChangeable, "entity")
                });
            // Results from the account, contact, category and payment method validators are
            // gathered into one array, each tagged with the JSON path of its field.
            var results = Enumerable.Empty<ValidationResult>()
                .Concat(DepositToAccountValidator.Validate(entity, () => context.GetDefaultAccountId(DefaultAccountSettingType.CashReceiptsUseToDepositIn),
                    context.GetAccountId, JSonPath.PathFor<ReceiveMoneyTxn, AccountLink>(t => t.Account)))
                .Concat(ContactValidator.ValidateNonNullCardExists(
                (CardLink)entity.Contact,
                g => context.GetCardId(),
                JSonPath.PathFor<ReceiveMoneyTxn, ContactLink>(t => t.Contact)))
                .Concat(CategoryValidator.ValidateNonNullCategoryExists(entity.Category, context.GetCategoryId,
                        JSonPath.PathFor<ReceiveMoneyTxn, CategoryLink>(t => t.Category)))
                .Concat(PaymentMethodValidator.ValidatePaymentMethod(entity.PaymentMethod, context.GetPaymentMethodId,
                        JSonPath.PathFor<ReceiveMoneyTxn, string>(t => t.PaymentMethod)))
                .ToArray();


            // Line checks run only when there are lines. These are duplicate RowID detection plus
            // a per-line check given the line index and the aggregate's accrual setting.
            return entity.Lines.IsEmpty()
                ? results
                : results
                    .Concat(
                        HuxleyMappingValidator.ValidateNonDuplicateRowIds(entity.Lines,
                            JSonPath.PathFor<ReceiveMoneyTxn, IEnumerable<ReceiveMoneyTxnLine>>(r => r.Lines)))
                    .Concat(entity.Lines.SelectMany((l, i) => ValidateCashPaymentLine(l, i, context, aggregate.AccrualSwitchedOn)))
                    .ToArray();
        }

        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, ReceiveMoneyTxn entity)
        {
            // A duplicate reported by the service becomes ReceiptDuplicate against Date with Info
            // severity, and every other code goes to the base translation.
            if (result.Code == HuxleyErrorCodes.Duplicate)
            {
                return new ValidationResult(ValidationErrorCodes.ReceiptDuplicate,
                    JSonPath.PathFor<ReceiveMoneyTxn, DateTime>(sm => sm.Date),
                    Severity.Info);
            }

            return base.TranslateHuxleyValidation(result, entity);
        }

        private static Tuple<ReceiveMoneyTxnLine, ICashReceiptEventLine>[] PrepareForMapLines(ReceiveMoneyTxn entity,
            ICashReceiptService huxleyAggregateService,
            ICashReceiptEvent huxleyAggregate)
        {
            // A null Lines list removes every line from the aggregate.
            if (entity.Lines == null)
            {
                huxleyAggregate.Lines.Clear();
                return new Tuple<ReceiveMoneyTxnLine, ICashReceiptEventLine>[0];
            }

            // ToList takes the matches before the Clear below. A deferred query would otherwise
            // run against the emptied collection and find no existing lines.
            var existingLines = huxleyAggregate.Lines
                .Where(evl => entity.Lines.Select(gjl => gjl.RowID).Contains(evl.Id))
                .ToList();

            huxleyAggregate.Lines.Clear();

            // Left join: DefaultIfEmpty yields null when no existing line matches, and the ?? then
            // supplies a new line.
            return (from gjl in entity.Lines
                    join evl in existingLines on gjl.RowID equals evl.Id into lj
                    from subEvl in lj.DefaultIfEmpty()
                    select new Tuple<ReceiveMoneyTxnLine, ICashReceiptEventLine>(gjl, (ICashReceiptEventLine)(subEvl ?? huxleyAggregateService.GetNewLine()))

                ).ToArray();
        }

        /// <summary>
        /// Copies each entity line onto its paired aggregate line and re-adds the lines in pair
        /// order, so aggregate positions match positions in the pair array.
        /// </summary>
        private static void MapLines(IReceiveMoneyTxnDataContext context,
            IEnumerable<Tuple<ReceiveMoneyTxnLine, ICashReceiptEventLine>> linesMap,
            ICashReceiptEvent gae)
        {
            foreach (var lineMap in linesMap)
            {
                var entityLine = lineMap.Item1;
                var huxleyLine = lineMap.Item2;

                // Carries the client's RowVersion onto the line as bytes.
                huxleyLine.ChangeCtr = entityLine.RowVersion.ToBytes();
                huxleyLine.Amount.Value = entityLine.Amount;
                huxleyLine.Description = entityLine.Memo;
                // A missing Account or Job leaves the matching id null instead of looking it up.
                huxleyLine.AccountId = entityLine.Account.Maybe(acct => context.GetAccountId(acct.UID), null as int?);
                huxleyLine.JobId = entityLine.Job.Maybe(job => context.GetJobId(job.UID), null as int?);
                huxleyLine.UnitCount = entityLine.UnitCount;

                gae.Lines.Add(huxleyLine);
            }
        }

        private static void SetTaxOnLine(ReceiveMoneyTxn receiveMoneyTxn,
            ICashReceiptServiceLocalTax cashPaymentService,
            Tuple<ReceiveMoneyTxnLine, ICashReceiptEventLine>[] linesMap,
            ICashReceiptEvent _event,
            IReceiveMoneyTxnDataContext context)
        {
            foreach (var lineMap in linesMap)
            {
                var entityLine = lineMap.Item1;
                // Finds the tax code by UID among the company's codes. The result is null when the
                // line has no TaxCode or no code matches, and SingleOrDefault throws if two codes
                // share the UID.
                var tax = entityLine.TaxCode.Maybe(tc =>
                    context.GetTaxCodes().Values.Cast<ISAPITaxCode>().SingleOrDefault(t => t.UID == tc.UID)
                        , null as ISAPITaxCode);
                // This position in the pair array is used as the aggregate line index, which holds
                // when the lines were added by MapLines in the same order.
                var lineIndex = Array.IndexOf(linesMap, lineMap);
                // Tax-inclusive transactions pass the entity line amount to the service, and
                // tax-exclusive ones use the overload without it.
                if (receiveMoneyTxn.IsTaxInclusive)
                {
                    cashPaymentService.SetTaxLocally(_event, lineIndex, tax, entityLine.Amount, context.GetTaxCodes());
                }
                else
                {
                    cashPaymentService.SetTaxLocally(_event, lineIndex, tax, context.GetTaxCodes());
                }
            }
        }
    }
}
