/*
 * Maps business events to GeneralJournal API contracts. It supplies the three overrides
 * QueryHelperBase works with: the fetch query, the single-item predicate and the
 * entity-to-contract mapping. The query fetches only the listed columns and prefetch paths. Any
 * field the mapping or the line conversion reads must stay in those lists, or it will hold no
 * fetched value.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal class GeneralJournalRepositoryQueryHelper : QueryHelperBase<BusinessEventEntity, GeneralJournal>
    {
        public GeneralJournalRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) {}

        public override Func<BusinessEventEntity, ApiCompanyFile, GeneralJournal> MapHuxleyLLBLEntityToApiEntity =>
            (_huxleyEntity, _companyFile) => new GeneralJournal
            {
                RowVersion = _huxleyEntity.ChangeCtr.ToLong(),
                Id = _huxleyEntity.Description,
                DateOccurred = _huxleyEntity.DateOccurred,
                Memo = _huxleyEntity.Memo,
                GSTReportingMethod =(_huxleyEntity.BusinessEventLinesUsingParent.Any(bel => bel.TaxTransaction.Maybe(tt => tt.IsCollected, false))) ? GSTReportingMethod.Cash : GSTReportingMethod.Accrual,
                IsYearEndAdjustment = _huxleyEntity.DateOccurredIs13Period,
                CategoryId = _huxleyEntity.Category.Maybe(t => t.CategoryNumber),
                Lines = _huxleyEntity.BusinessEventLinesUsingParent.Select(__ => __.ToGeneralJournalLine()).ToList()
            };

        /// <summary>
        /// Looks up a journal by its Description, matching the Id set in the mapping.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id) => BusinessEventFields.Description == id;

        /// <summary>
        /// Only business events with Type 2 are returned. Lines, their account, job, tax
        /// transaction, tax code and tax components are all prefetched in this one query, so the
        /// mapping can walk them without further fetches.
        /// </summary>
        public override EntityQuery<BusinessEventEntity> GetApiEntityQuery() =>
            new QueryFactory().BusinessEvent
                .Include(BusinessEventFields.ChangeCtr, BusinessEventFields.Description, BusinessEventFields.DateOccurred, BusinessEventFields.Memo, BusinessEventFields.DateOccurredIs13Period)
                .Where(BusinessEventFields.Type == 2)
                .WithPath(BusinessEventEntity.PrefetchPathCategory.WithInclusions(CategoryFields.CategoryNumber))
                .WithPath(BusinessEventEntity.PrefetchPathBusinessEventLinesUsingParent.WithInclusions(
                            BusinessEventLineFields.RecordId, BusinessEventLineFields.ChangeCtr, BusinessEventLineFields.AccountId, BusinessEventLineFields.IsCredit, BusinessEventLineFields.Description, BusinessEventLineFields.Amount)
                        .WithSubPath(BusinessEventLineEntity.PrefetchPathAccount.WithInclusions(AccountFields.AccountName, AccountFields.AcctType, AccountFields.AccountNumber))
                        .WithSubPath(BusinessEventLineEntity.PrefetchPathJob.WithInclusions(JobFields.Identifier))
                        .WithSubPath(BusinessEventLineEntity.PrefetchPathTaxTransaction.WithInclusions(TaxTransactionFields.TaxCodeId, TaxTransactionFields.IsCollected)
                            .WithSubPath(TaxTransactionEntity.PrefetchPathTaxCode.WithInclusions(TaxCodeFields.Code))
                            .WithSubPath(TaxTransactionEntity.PrefetchPathTaxTransactionComponents.WithInclusions(TaxTransactionComponentFields.TaxCodeId, TaxTransactionComponentFields.Amount)
                                .WithSubPath(TaxTransactionComponentEntity.PrefetchPathTaxCode.WithInclusions(TaxCodeFields.PayedBehaviour, TaxCodeFields.TaxCodeType)))));
    }
}
