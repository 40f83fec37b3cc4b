/*
 * Reads general journals as flat rows and folds them back into journal contracts.
 * GeneralJournalsQuery left joins each business event to its category, lines, account, job, tax
 * transaction and tax components, so the result has one row per line per tax component, with the
 * journal's fields repeated on each row. GetEntities runs that query with the caller's filter,
 * then groups the rows by journal UID and, within each journal, by line record id.
 * GetPrimaryKeyQuery stands apart: it finds one business event by a UID given as a string.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using GeneralJournal = VALNEVIK.AccountRight.API.Version2.Contracts.GeneralJournal;

    internal partial class GeneralJournalRepositoryQueryHelperEx
    {
        /// <summary>
        /// The tax code table is joined twice, once for the tax transaction's code and once for
        /// each component's code; every field read from either join must carry the same alias
        /// through SetObjectAlias, or the two joins cannot be told apart.
        /// </summary>
        private const string AliasTransactionTaxCode = "TTC";
        private const string AliasComponentTaxCode = "CTC";

        /// <summary>
        /// Reads the general journals one row per line and tax component, then makes one journal per UID with one line
        /// per line record, its tax amount the sum of its components'.
        /// </summary>
        protected override IEnumerable<GeneralJournal> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<GeneralJournalDto> rows;
            // The adapter is disposed once the rows are fetched into a list, so the grouping below
            // works on memory only.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                rows = adapter.FetchQuery(GeneralJournalsQuery(filterPredicate));
            }

            // Example: a journal with two lines, the first taxed with two components and the
            // second untaxed, comes back as three rows; grouping gives one journal, its header
            // from the first row, and two lines, the first one's tax amount summed over its two
            // rows. Journals come out in the order their first rows came from the database, since
            // the query sets no order.
            return rows
                .GroupBy(r => r.GeneralJournalUID)
                .Select(journalRows =>
                {
                    var journal = journalRows.First().ToGeneralJournal();
                    // A journal with no lines still yields one row from the left joins, with a
                    // null line record id; skipping such rows leaves that journal with no lines
                    // rather than one empty line.
                    foreach (var lineRows in journalRows.Where(r => r.GeneralJournalLineRecordID.HasValue)
                                 .GroupBy(r => r.GeneralJournalLineRecordID.Value))
                    {
                        var line = lineRows.First().ToGeneralJournalLine();
                        // Each row of a line carries one of its tax components, so summing over
                        // the rows adds up the components' tax; an untaxed line has a single row.
                        line.TaxAmount = lineRows.Sum(r => r.CalculateTaxAmount());
                        journal.AddLine(line);
                    }

                    return journal;
                })
                .ToList();
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws a FormatException when the key is not a GUID; the Type condition
            // is the same one the main query below applies.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & BusinessEventFields.Type == UniDataEntityTypeEnum.BusinessEvent);
        }

        private static DynamicQuery<GeneralJournalDto> GeneralJournalsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Category).On(CategoryFields.RecordId == BusinessEventFields.CategoryId)
                    .LeftJoin(factory.BusinessEventLine).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.Account).On(AccountFields.RecordId == BusinessEventLineFields.AccountId)
                    .LeftJoin(factory.Job).On(JobFields.RecordId == BusinessEventLineFields.JobId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.BusinessEventLineId == BusinessEventLineFields.RecordId)
                    .LeftJoin(factory.TaxCode.As(AliasTransactionTaxCode)).On(TaxCodeFields.RecordId.SetObjectAlias(AliasTransactionTaxCode) == TaxTransactionFields.TaxCodeId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId)
                    .LeftJoin(factory.TaxCode.As(AliasComponentTaxCode)).On(TaxCodeFields.RecordId.SetObjectAlias(AliasComponentTaxCode) == TaxTransactionComponentFields.TaxCodeId))
                .Select(() => new GeneralJournalDto
                {
                    GeneralJournalChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    GeneralJournalDescription = BusinessEventFields.Description.ToValue<string>(),
                    GeneralJournalDateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    GeneralJournalMemo = BusinessEventFields.Memo.ToValue<string>(),
                    GeneralJournalUID = BusinessEventFields.Uid.ToValue<Guid>(),
                    GeneralJournalDateOccurredIs13Period = BusinessEventFields.DateOccurredIs13Period.ToValue<bool>(),
                    ForeignCurrencyID = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                    CategoryUID = CategoryFields.Uid.ToValue<Guid?>(),
                    CategoryNumber = CategoryFields.CategoryNumber.ToValue<string>(),
                    CategoryName = CategoryFields.CategoryName.ToValue<string>(),
                    GeneralJournalLineRecordID = BusinessEventLineFields.RecordId.ToValue<int?>(),
                    GeneralJournalLineChangeCtr = BusinessEventLineFields.ChangeCtr.ToValue<byte[]>(),
                    GeneralJournalLineAccountID = BusinessEventLineFields.AccountId.ToValue<int?>(),
                    GeneralJournalLineIsCredit = BusinessEventLineFields.IsCredit.ToValue<bool?>(),
                    GeneralJournalLineDescription = BusinessEventLineFields.Description.ToValue<string>(),
                    GeneralJournalLineAmount = BusinessEventLineFields.Amount.ToValue<decimal?>(),
                    AccountUID = AccountFields.Uid.ToValue<Guid?>(),
                    AccountName = AccountFields.AccountName.ToValue<string>(),
                    AccountIdentifier = AccountFields.Identifier.ToValue<string>(),
                    JobUID = JobFields.Uid.ToValue<Guid?>(),
                    JobIdentifier = JobFields.Identifier.ToValue<string>(),
                    JobName = JobFields.Name.ToValue<string>(),
                    TaxTransactionTaxCodeID = TaxTransactionFields.TaxCodeId.ToValue<int?>(),
                    TaxTransactionIsCollected = TaxTransactionFields.IsCollected.ToValue<bool?>(),
                    TaxTransactionTaxCodeUID = TaxCodeFields.Uid.SetObjectAlias(AliasTransactionTaxCode).ToValue<Guid?>(),
                    TaxTransactionTaxCode = TaxCodeFields.Code.SetObjectAlias(AliasTransactionTaxCode).ToValue<string>(),
                    TaxTransactionComponentTaxCodeID = TaxTransactionComponentFields.TaxCodeId.ToValue<int?>(),
                    TaxTransactionComponentTaxAmount = TaxTransactionComponentFields.Amount.ToValue<decimal?>(),
                    TaxTransactionComponentPayedBehaviour = TaxCodeFields.PayedBehaviour.SetObjectAlias(AliasComponentTaxCode).ToValue<int?>(),
                    TaxTransactionComponentTaxCodeType = TaxCodeFields.TaxCodeType.SetObjectAlias(AliasComponentTaxCode).ToValue<int?>()
                })
                .Where(BusinessEventFields.Type == UniDataEntityTypeEnum.BusinessEvent);
            // The caller's filter is ANDed onto the business event type condition, so it narrows
            // the query rather than replacing it.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
