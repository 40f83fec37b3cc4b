/*
 * Maps stored tax code records to the public tax code contract and builds the query that loads
 * them. GetApiEntityQuery fetches a narrowed set of tax code columns, together with prefetched
 * paid and collected account links and any linked card. The mapping delegate then reads only those
 * loaded values. The tax code type decides which contract account properties are filled from the
 * collected and paid links, and the rest stay null. Identifiers come from each record's UID, and
 * GetSelectedItemPredicate matches a single record by that UID.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;
using AccountLink = VALNEVIK.AccountRight.API.Version2.Contracts.AccountLink;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class TaxCodeRepositoryQueryHelper : QueryHelperBase2<TaxCodeEntity, TaxCode>
    {
        public TaxCodeRepositoryQueryHelper(Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// The company file argument is not used. As an example, a W2Withholding code yields
        /// WithholdingCreditAccount from the collected link and WithholdingPayableAccount from the
        /// paid link, while TaxCollectedAccount, TaxPaidAccount and ImportDutyPayableAccount stay
        /// null.
        /// </summary>
        public override Func<TaxCodeEntity, ApiCompanyFile, TaxCode> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                return (huxleyEntity, companyFile) =>
                    new TaxCode()
                    {
                        RowVersion = huxleyEntity.ChangeCtr.ToLong(),
                        Code = huxleyEntity.Code,
                        Description = huxleyEntity.Description,
                        Type = (TaxCodeType)huxleyEntity.TaxCodeType,
                        Rate = (decimal)huxleyEntity.Rate,
                        LastModified = huxleyEntity.LastModified,
                        TaxCollectedAccount = huxleyEntity.TaxCodeType != Huxley.DomainConstants.TaxCodeType.W4Withholding && huxleyEntity.TaxCodeType != Huxley.DomainConstants.TaxCodeType.W2Withholding && huxleyEntity.TaxCodeType != Huxley.DomainConstants.TaxCodeType.ExemptImport
                                            ? GetAccountLink(huxleyEntity.TaxCodeCollectedAccount.Account)
                                            : null,
                        TaxPaidAccount = huxleyEntity.TaxCodeType == Huxley.DomainConstants.TaxCodeType.GST
                                            ? GetAccountLink(huxleyEntity.TaxCodePaidAccount.Account)
                                            : null,
                        WithholdingCreditAccount = huxleyEntity.TaxCodeType == Huxley.DomainConstants.TaxCodeType.W2Withholding || huxleyEntity.TaxCodeType == Huxley.DomainConstants.TaxCodeType.W4Withholding
                                            ? GetAccountLink(huxleyEntity.TaxCodeCollectedAccount.Account)
                                            : null,
                        WithholdingPayableAccount = huxleyEntity.TaxCodeType == Huxley.DomainConstants.TaxCodeType.W2Withholding || huxleyEntity.TaxCodeType == Huxley.DomainConstants.TaxCodeType.W4Withholding
                                            ? GetAccountLink(huxleyEntity.TaxCodePaidAccount.Account)
                                            : null,
                        ImportDutyPayableAccount = huxleyEntity.TaxCodeType == Huxley.DomainConstants.TaxCodeType.ExemptImport
                                            ? GetAccountLink(huxleyEntity.TaxCodePaidAccount.Account)
                                            : null,
                        LinkedSupplier = huxleyEntity.Card == null
                                            ? null
                                            : new VALNEVIK.AccountRight.API.Version2.Contracts.SupplierLink
                                            {
                                                UID = huxleyEntity.Card.Uid.GetValueOrDefault(),
                                                Name = huxleyEntity.Card.GetCardName(),
                                                DisplayID = huxleyEntity.Card.CardIdentifier
                                            },
                        LuxuryCarTaxThreshold = huxleyEntity.Threshold,
                        UID = GetEntityIdentifier(huxleyEntity)
                    };
            }
        }

        protected override Guid GetEntityIdentifier(TaxCodeEntity huxleyEntity)
        {
            // A record without a UID maps to Guid.Empty.
            return huxleyEntity.Uid.GetValueOrDefault();
        }

        public override IPredicate GetSelectedItemPredicate(string id)
        {
            // The string must parse as a Guid: new Guid throws FormatException for a malformed id
            // and ArgumentNullException for null.
            return TaxCodeFields.Uid == new Guid(id);
        }

        public override EntityQuery<TaxCodeEntity> GetApiEntityQuery()
        {
            // Rows whose type equals the enum's zero-valued default are excluded. Include limits
            // the columns loaded, so any new field the mapping reads must also be added here and
            // to the matching prefetch inclusions, or it will not be populated.
            return new QueryFactory().TaxCode
                .Where(TaxCodeFields.TaxCodeType != default(TaxCodeType))
                .Include(
                TaxCodeFields.Code, TaxCodeFields.TaxCodeType, TaxCodeFields.Rate, TaxCodeFields.RecordId, 
                    TaxCodeFields.Description, TaxCodeFields.Threshold, TaxCodeFields.ChangeCtr, 
                    TaxCodeFields.LastModified, TaxCodeFields.Uid)
                .WithPath(TaxCodeEntity.PrefetchPathTaxCodePaidAccount.WithInclusions(TaxCodePaidAccountFields.AccountRecordId, TaxCodePaidAccountFields.TaxCodeId, TaxCodePaidAccountFields.ChangeCtr)
                        .WithSubPath(TaxCodePaidAccountEntity.PrefetchPathAccount).WithInclusions(AccountFields.Identifier, AccountFields.AccountName, AccountFields.Uid))
                .WithPath(TaxCodeEntity.PrefetchPathTaxCodeCollectedAccount.WithInclusions(TaxCodeCollectedAccountFields.AccountRecordId, TaxCodeCollectedAccountFields.TaxCodeId, TaxCodeCollectedAccountFields.ChangeCtr)
                        .WithSubPath(TaxCodeCollectedAccountEntity.PrefetchPathAccount).WithInclusions(AccountFields.Identifier, AccountFields.AccountName, AccountFields.Uid))
                .WithPath(TaxCodeEntity.PrefetchPathCard.WithInclusions(CardFields.CardIdentifier, CardFields.IsIndividual, CardFields.Name, CardFields.Name2, CardFields.CompanyName, CardFields.Uid));
        }
        private static AccountLink GetAccountLink(AccountEntity account)
        {
            // Returning null for a missing account makes the contract property null instead of a
            // link with empty values.
            if (account == null) { return null; }
            else
            {
                return new AccountLink()
                {
                    UID = account.Uid.GetValueOrDefault(),
                    Name = account.AccountName,
                    DisplayID = account.Identifier
                };
            }
        }
    }
}
