/*
 * Translates OData queries on GeneralJournal contracts into LLBLGen queries over business-event
 * data. A static constructor registers which database field each OData property path filters or
 * sorts on, and the instance supplies the predicate for fetching a single journal by its ID.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using GeneralJournal = VALNEVIK.AccountRight.API.Version2.Contracts.GeneralJournal;

    internal partial class GeneralJournalRepositoryQueryHelperEx : QueryHelperEx<GeneralJournal>
    {
        protected Dictionary<int, CurrencyLink> CurrencyLinks { get; private set; }

        /// <summary>
        /// Runs once, before the type is first used, and writes into the PropertyMapCache shared by
        /// every ODataQueryHelper&lt;GeneralJournal&gt; user. Indexer assignment replaces any
        /// existing entry for the same path.
        /// </summary>
        static GeneralJournalRepositoryQueryHelperEx()
        {
            ODataQueryHelper<GeneralJournal>.PropertyMapCache[
                ODataQueryHelper<GeneralJournal>.GetFullODataPropertyPathName<Guid>(i => i.UID)] =
                new PropertyMapEntry(BusinessEventFields.Uid);
            ODataQueryHelper<GeneralJournal>.PropertyMapCache[
                ODataQueryHelper<GeneralJournal>.GetFullODataPropertyPathName<DateTime>(i => i.DateOccurred)] =
                new PropertyMapEntry(BusinessEventFields.DateOccurred);
            ODataQueryHelper<GeneralJournal>.PropertyMapCache[
                ODataQueryHelper<GeneralJournal>.GetFullODataPropertyPathName<bool>(i => i.IsYearEndAdjustment)] =
                new PropertyMapEntry(BusinessEventFields.DateOccurredIs13Period);
            ODataQueryHelper<GeneralJournal>.PropertyMapCache[
                ODataQueryHelper<GeneralJournal>.GetFullODataPropertyPathName<string>(i => i.DisplayID)] =
                new PropertyMapEntry(BusinessEventFields.Description);

            // Nested paths are keyed by their full OData path, so Category.UID resolves to the
            // category table's Uid field.
            ODataQueryHelper<GeneralJournal>.PropertyMapCache[
                ODataQueryHelper<GeneralJournal>.GetFullODataPropertyPathName<Guid>(i => i.Category.UID)] =
                new PropertyMapEntry(CategoryFields.Uid);
        }

        public GeneralJournalRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // Both conditions must hold, so a row with this UID but a different entity type does
            // not match.
            return BusinessEventFields.Uid == id & BusinessEventFields.Type == UniDataEntityTypeEnum.BusinessEvent;
        }
    }
}
