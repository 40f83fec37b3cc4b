/*
 * Turns an API tax code into a Huxley ITaxCode aggregate, checking its supplier card and accounts
 * before any field is written. MapApiEntityToHuxleyAggregate builds a DependantData from the
 * incoming entity. Validate and the mapping code then read the supplier card id and the account
 * UID-to-key map through the same two Memoize-wrapped delegates. Any validation error throws
 * ValidationException and leaves the aggregate untouched. A switch on the tax code type then picks
 * which pair of API accounts becomes the aggregate's collected and paid account ids.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain.Validation;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.Services.API.Entities;
    using TaxCodeType = VALNEVIK.AccountRight.API.Version2.Contracts.TaxCodeType;

    public class TaxCodeRepositoryCommandHelper : CommandHelperBase4<ITaxCode, TaxCode, ITaxCodeService, ICommandContext>
    {
        public TaxCodeRepositoryCommandHelper(
            Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Each of the five accounts gets two checks, an existence check through the account map
        /// and a non-header check, and the supplier gets a card check. Every result is joined into
        /// one lazy sequence, so no lookup runs until the caller enumerates it.
        /// </summary>
        private static IEnumerable<ValidationResult> Validate(TaxCode apiEntity, DependantData context)
        {
            return Enumerable.Empty<ValidationResult>()
                .Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.LinkedSupplier,
                                    g => context.GetCardId(),
                                    JSonPath.PathFor<TaxCode>(r => r.LinkedSupplier.UID)))
                .Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.ImportDutyPayableAccount,
                                    g => (context.GetAccountsMap()).Map(g),
                                    JSonPath.PathFor<TaxCode>(r => r.ImportDutyPayableAccount.UID)))
                .Concat(AccountValidator.ValidateAccountIsNonHeader(apiEntity.ImportDutyPayableAccount,
                                    g => IsHeaderAccount(g, context),
                                    JSonPath.PathFor<TaxCode>(r => r.ImportDutyPayableAccount.UID)))
                .Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.TaxCollectedAccount,
                                    g => (context.GetAccountsMap()).Map(g),
                                    JSonPath.PathFor<TaxCode>(r => r.TaxCollectedAccount.UID)))
                .Concat(AccountValidator.ValidateAccountIsNonHeader(apiEntity.TaxCollectedAccount,
                                    g => IsHeaderAccount(g, context),
                                    JSonPath.PathFor<TaxCode>(r => r.TaxCollectedAccount.UID)))
                .Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.TaxPaidAccount,
                                    g => (context.GetAccountsMap()).Map(g),
                                    JSonPath.PathFor<TaxCode>(r => r.TaxPaidAccount.UID)))
                .Concat(AccountValidator.ValidateAccountIsNonHeader(apiEntity.TaxPaidAccount,
                                    g => IsHeaderAccount(g, context),
                                    JSonPath.PathFor<TaxCode>(r => r.TaxPaidAccount.UID)))
                .Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.WithholdingCreditAccount,
                                    g => (context.GetAccountsMap()).Map(g),
                                    JSonPath.PathFor<TaxCode>(r => r.WithholdingCreditAccount.UID)))
                .Concat(AccountValidator.ValidateAccountIsNonHeader(apiEntity.WithholdingCreditAccount,
                                    g => IsHeaderAccount(g, context),
                                    JSonPath.PathFor<TaxCode>(r => r.WithholdingCreditAccount.UID)))
                .Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.WithholdingPayableAccount,
                                    g => (context.GetAccountsMap()).Map(g),
                                    JSonPath.PathFor<TaxCode>(r => r.WithholdingPayableAccount.UID)))
                .Concat(AccountValidator.ValidateAccountIsNonHeader(apiEntity.WithholdingPayableAccount,
                                    g => IsHeaderAccount(g, context),
                                    JSonPath.PathFor<TaxCode>(r => r.WithholdingPayableAccount.UID)));
        }

        /// <summary>
        /// Returns false for a UID that is missing from the map, so an unknown account is reported
        /// by the existence check only and not also as a header. Values found in the map are cast
        /// to IAccountLookup, so a value of any other lookup type would throw here.
        /// </summary>
        private static bool IsHeaderAccount(Guid accountUid, DependantData context)
        {
            var map = context.GetAccountsMap();

            return map.ContainsKey(accountUid) && ((IAccountLookup)map[accountUid]).IsHeader;
        }

        public override ITaxCode MapApiEntityToHuxleyAggregate(
            ApiCompanyFile companyFile,
            TaxCode apiEntity,
            ITaxCode huxleyAggregate,
            params object[] args)
        {
            var context = new DependantData(companyFile, CommandContext, apiEntity);

            // ToList enumerates the lazy sequence once, so Any and the exception both use the same
            // materialised errors.
            var validationErrors = Validate(apiEntity, context).ToList();

            if (validationErrors.Any())
            {
                throw new ValidationException(validationErrors);
            }

            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Code = apiEntity.Code;
            huxleyAggregate.Description = apiEntity.Description;
            huxleyAggregate.CodeType = apiEntity.Type;
            huxleyAggregate.Rate = (double)apiEntity.Rate;
            ((ISAPITaxCode)huxleyAggregate).UID = apiEntity.UID;

            // These defaults stay in place for any type the switch does not list. The GST case
            // sets them to the same values again.
            Guid? collectedAccount = apiEntity.TaxCollectedAccount.Maybe(a => (Guid?)a.UID);
            Guid? paidAccount = apiEntity.TaxPaidAccount.Maybe(a => (Guid?)a.UID);

            // Handling difference labels for tax on/ payable / credit / receivable 
            switch (apiEntity.Type)
            {
                case TaxCodeType.GST:
                    collectedAccount = apiEntity.TaxCollectedAccount.Maybe(a => (Guid?)a.UID);
                    paidAccount = apiEntity.TaxPaidAccount.Maybe(a => (Guid?)a.UID);
                    break;

                // Only the collected account changes here, and paid keeps TaxPaidAccount. For a
                // Tax code with ImportDutyPayableAccount null and TaxCollectedAccount set,
                // collectedAccount ends up null and CollectedAccountId is written as null.
                case TaxCodeType.Tax:
                    collectedAccount = apiEntity.ImportDutyPayableAccount.Maybe(a => (Guid?)a.UID);
                    break;

                case TaxCodeType.WithHoldingTax:
                    collectedAccount = apiEntity.WithholdingCreditAccount.Maybe(a => (Guid?)a.UID);
                    paidAccount = apiEntity.WithholdingPayableAccount.Maybe(a => (Guid?)a.UID);
                    break;
            }

            // A chosen UID is turned into its integer key through the shared account map. When no
            // account was chosen, the id is set to null and the map is not touched.
            huxleyAggregate.CollectedAccountId = (collectedAccount.HasValue) ? context.GetAccountsMap().Map(collectedAccount.Value) : (int?)null;
            huxleyAggregate.PaidAccountId = (paidAccount.HasValue) ? context.GetAccountsMap().Map(paidAccount.Value) : (int?)null;
            
            // This is null when no linked supplier was sent, because the card lookup inside
            // GetCardId is only reached through Maybe on LinkedSupplier.
            huxleyAggregate.LinkedCardId = context.GetCardId();

            huxleyAggregate.Threshold = apiEntity.LuxuryCarTaxThreshold;            
            
            return huxleyAggregate;
        }

        /// <summary>
        /// Reads the UID through the same ISAPITaxCode cast that the mapping uses to write it, so
        /// the aggregate must implement that interface.
        /// </summary>
        protected override Guid? GetUidFromAggregate(ITaxCode huxleyAggregate)
        {
            return ((ISAPITaxCode)huxleyAggregate).UID;
        }

        /// <summary>
        /// Holds the lookups that validation and mapping share for one request, built from a single
        /// TaxCode and company file.
        /// </summary>
        private class DependantData
        {
            public Func<int?> GetCardId { get; private set; }

            public Func<IDictionary<Guid, ILookup>> GetAccountsMap { get; private set; }

            public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext, TaxCode entity)
            {
                // Holds the UIDs of the non-null accounts only, in the order listed below. An
                // account used in two roles is added twice.
                var accounts = new List<Guid>();

                entity.ImportDutyPayableAccount.Do(a => accounts.Add(a.UID));
                entity.TaxCollectedAccount.Do(a => accounts.Add(a.UID));
                entity.TaxPaidAccount.Do(a => accounts.Add(a.UID));
                entity.WithholdingCreditAccount.Do(a => accounts.Add(a.UID));
                entity.WithholdingPayableAccount.Do(a => accounts.Add(a.UID));

                // Asks for the card id with CardType.Tax, using the supplier's UID and DisplayID.
                // The result is null when LinkedSupplier is null.
                GetCardId = Extensions.Memoize<int?>(() => { return entity.LinkedSupplier.Maybe(s => commandContext.SurrogateKeyHelper.GetCardId(companyFile, s.UID, s.DisplayID, Huxley.API.Entities.CardType.Tax)); });
                // The accounts list is captured and only turned into an array when the delegate is
                // first invoked, which happens after the constructor has filled it.
                GetAccountsMap = Extensions.Memoize<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile, accounts.ToArray()));
            }
        }
    }
}
