/*
 * Reads inventory adjustments for the OData query layer. A static table maps contract properties
 * to business-event columns, and GetEntities uses one filter predicate to fetch both header and
 * line rows, plus the account and category link tables, inside a single adapter scope. Headers are
 * then projected to contract objects, and each takes the lines that share its RecordID. The
 * projection is deferred, so it runs only when the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Query helper for InventoryAdjustmentRepositoryQueryHelperEx
    /// </summary>
    internal partial class InventoryAdjustmentRepositoryQueryHelperEx : QueryHelperEx<InventoryAdjustment>
    {
        private const string AliasLocationIdentifier = "location_identifier";
        private const string AliasLocationName = "location_name";
        private const int InventoryAdjustmentEventType = 10;

        public InventoryAdjustmentRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Registers, once per type load, which business-event field each filterable contract
        /// property maps to, so OData paths on UID, journal number, date and year-end flag resolve
        /// to columns; the year-end flag maps to DateOccurredIs13Period.
        /// </summary>
        static InventoryAdjustmentRepositoryQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] =
                new PropertyMapEntry(BusinessEventFields.Uid);
            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.InventoryJournalNumber)] =
                new PropertyMapEntry(BusinessEventFields.Description);
            PropertyMapCache[GetFullODataPropertyPathName<DateTime>(i => i.Date)] =
                new PropertyMapEntry(BusinessEventFields.DateOccurred);
            PropertyMapCache[GetFullODataPropertyPathName<bool>(i => i.IsYearEndAdjustment)] =
                new PropertyMapEntry(BusinessEventFields.DateOccurredIs13Period);
        }

        #region Query helper functions

        /// <summary>
        /// Lookup by id compares against the business event's Uid column, matching the UID mapping
        /// above.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return (BusinessEventFields.Uid == id);
        }

        protected override IEnumerable<InventoryAdjustment> GetEntities(
            ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            List<InventoryAdjustmentDto> adjustments;
            Dictionary<int, List<InventoryAdjustmentLineDto>> lines;
            using (var ep = new ApiAdapter(apiCompanyFile))
            {
                adjustments = ep.FetchQuery<InventoryAdjustmentDto>(InventoryAdjustmentQuery(filterPredicate));
                // Lines are fetched with the same filter predicate and grouped by RecordID, so
                // each header finds its lines with one dictionary lookup; only RecordIDs with at
                // least one line get a key.
                lines = ep.FetchQuery<InventoryAdjustmentLineDto>(
                    InventoryAdjustmentLineQuery(filterPredicate)).GroupBy(l => l.RecordID)
                    .ToDictionary(g => g.Key, g => g.ToList());
                // The link tables are kept on the instance and read only when the returned
                // sequence is enumerated, so a second GetEntities call before that enumeration
                // replaces the tables the first result will use.
                this.CategoryLinks = ep.GetCategoryLinks();
                this.AccountLinks = ep.GetAccountLinks();
            }

            // No DTO is converted here; the deferred projection uses only the already-fetched
            // lists, so it still works after the adapter above is disposed.
            return adjustments.Select(dto =>
                                     {
                                         // ChangeCtr becomes RowVersion through ToLong, and a null
                                         // CategoryID is looked up as key 0 in the category link
                                         // table.
                                         var adjust = new InventoryAdjustment
                                         {
                                             UID = dto.UID,
                                             RowVersion = dto.ChangeCtr.ToLong(),
                                             InventoryJournalNumber = dto.Description,
                                             Date = dto.DateOccured,
                                             IsYearEndAdjustment = dto.DateOccurredIs13Period,
                                             Memo = dto.Memo,
                                             Category = this.CategoryLinks[dto.CategoryID.GetValueOrDefault()]
                                         };
                                         List<InventoryAdjustmentLineDto> dtolines;
                                         // A header with no lines under its RecordID keeps Lines
                                         // unassigned rather than getting an empty list.
                                         if (lines.TryGetValue(dto.RecordID, out dtolines))
                                         {
                                             // Account links follow the same null-to-0 key rule as
                                             // categories; item, job and location links are
                                             // converted from their DTOs by extension methods.
                                             adjust.Lines = dtolines.Select(dtoLine => new InventoryAdjustmentLine
                                                                       {
                                                                           RowID = dtoLine.RowID,
                                                                           Quantity = dtoLine.UnitCount,
                                                                           UnitCost = dtoLine.UnitAmount,
                                                                           Amount = dtoLine.Amount,
                                                                           Item = dtoLine.ItemLink.ConvertToItemLink(),
                                                                           Account = AccountLinks[dtoLine.AccountId.GetValueOrDefault()],
                                                                           Job = dtoLine.JobLink.ConvertToJobLink(),
                                                                           Memo = dtoLine.Memo,
                                                                           RowVersion = dtoLine.ChangeCtr.ToLong(),
                                                                           Location = dtoLine.LocationLink.ConvertToLocationLink(),
                                                                       }).ToList();
                                         }
                                         return adjust;
                                     });
        }

        #endregion

        /// <summary>
        /// Account links from the adapter, keyed by account id and filled by GetEntities.
        /// </summary>
        protected Dictionary<int, AccountLink> AccountLinks { get; set; }

        /// <summary>
        /// Category links from the adapter, keyed by category id and filled by GetEntities.
        /// </summary>
        protected Dictionary<int, CategoryLink> CategoryLinks { get; set; }
    }
}
