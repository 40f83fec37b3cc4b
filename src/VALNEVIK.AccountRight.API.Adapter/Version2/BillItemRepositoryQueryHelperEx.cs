/*
 * Turns bill lines read from the company file into item-bill API lines, with links to the item,
 * account, location and job each line refers to. GetEntities keeps only item-layout bills.
 * GetAdditionalLinks loads one link dictionary per kind from the distinct ids across all lines.
 * BuildLine then fills each line from the base result and those dictionaries. The dictionaries are
 * instance state shared by the two calls, so GetAdditionalLinks must run for a set of lines before
 * BuildLine reads them.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  internal class BillItemRepositoryQueryHelperEx : BillWithLinesRepositoryQueryHelperEx<BillItem, BillItemLine>
  {
    public BillItemRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
    {
    }

    protected override BillLayoutType? BillType
    {
      get { return BillLayoutType.Item; }
    }

    /// <summary>
    /// Keyed by item id; filled by GetAdditionalLinks and read by BuildLine for type 13 lines.
    /// </summary>
    private Dictionary<int, ItemLink> ItemLinks { get; set; }

    private Dictionary<int, AccountLink> AccountLinks { get; set; }

    private Dictionary<int, LocationLink> LocationLinks { get; set; }

    protected override IEnumerable<BillItem> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
    {
      // Narrows the base result to item-layout bills after the query; Where is deferred, so the
      // filter runs when the caller enumerates.
      return base.GetEntities(apiCompanyFile, filterPredicate).Where(i => i.BillType == BillLayoutType.Item);
    }

    protected override void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<BillLineQueryDto>> lines)
    {
      // Lines without a job id are skipped, and Distinct means each id is requested once: job ids
      // 4, 4 and 7 across two bills ask for 4 and 7.
      var jobIds = lines.SelectMany(line => line.Value.Where(x=>x.JobId != null)).Select(l => l.JobId.GetValueOrDefault()).Distinct().ToArray();
      JobLinks = Dto.AdapterLinkHelpers.GetJobLinks(adapter, jobIds);

      var itemIds = lines.SelectMany(line => line.Value.Where(x=>x.ItemId != null)).Select(l => l.ItemId.GetValueOrDefault()).Distinct().ToArray();
      ItemLinks = Dto.AdapterLinkHelpers.GetItemLinks(adapter, itemIds);

      var locationIds = lines.SelectMany(line => line.Value.Where(x=>x.LocationId != null)).Select(l => l.LocationId.GetValueOrDefault()).Distinct().ToArray();
      LocationLinks = Dto.AdapterLinkHelpers.GetLocationLinks(adapter, locationIds);

      var accountIds = lines.SelectMany(line => line.Value.Where(x=>x.AccountId != null)).Select(l => l.AccountId.GetValueOrDefault()).Distinct().ToArray();
      AccountLinks = Dto.AdapterLinkHelpers.GetAccountLinks(adapter, accountIds);
    }

    protected override BillItemLine BuildLine(BillLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
    {
      var line = base.BuildLine(eventLine, isTaxInclusive, isForeign);

      switch (eventLine.Type)
      {
        case 13:
          // Each indexer lookup throws KeyNotFoundException if the id was not loaded; a null id is
          // looked up as key 0.
          line.Item = ItemLinks[eventLine.ItemId.GetValueOrDefault()];
          line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
          line.Location = LocationLinks[eventLine.LocationId.GetValueOrDefault()];
          line.ReceivedQuantity = eventLine.UnitCount.GetValueOrDefault();
          line.BillQuantity = eventLine.UnitCount.GetValueOrDefault();
          line.UnitPrice = isTaxInclusive ? eventLine.UnitAmountInclusive.GetValueOrDefault() : eventLine.UnitAmount.GetValueOrDefault();
          // The foreign price is set only for foreign bills, picking the inclusive or exclusive
          // foreign amount the same way UnitPrice does; a missing foreign amount becomes 0 here,
          // while the type 11 branch leaves it null.
          line.UnitPriceForeign = isForeign ? isTaxInclusive ? eventLine.UnitAmountInclusiveForeign.GetValueOrDefault() : eventLine.UnitAmountForeign.GetValueOrDefault() : (decimal?)null;
          line.DiscountPercent = eventLine.DiscountPercent.GetValueOrDefault();
          line.UnitOfMeasure = eventLine.UnitOfMeasure;
          break;
        case 11:
          line.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
          line.UnitCount = eventLine.UnitCount;
          line.UnitOfMeasure = eventLine.UnitOfMeasure;
          line.UnitPrice = isTaxInclusive ? eventLine.UnitAmountInclusive.GetValueOrDefault() : eventLine.UnitAmount.GetValueOrDefault();
          line.UnitPriceForeign = isForeign ? isTaxInclusive ? eventLine.UnitAmountInclusiveForeign : eventLine.UnitAmountForeign : null;
          line.DiscountPercent = eventLine.DiscountPercent.GetValueOrDefault();
          // Type 11 lines get zero for all three quantities; the literal keeps a scale of six
          // decimal places.
          line.ReceivedQuantity = 0.000000m;
          line.BillQuantity = 0.000000m;
          line.BackorderQuantity = 0.000000m;
          break;
      }

      // Lines of any other type come back with only the fields set by the base BuildLine.
      return line;
    }
  }
}
