/*
 * Reads time billing sale orders from a company file and maps them onto OrderTimeBilling entities.
 * GetEntities first loads the tax code links into a field and then defers to the base GetEntities.
 * MapLine reads that field, so it must be filled before any line is mapped. The projection and
 * join overrides widen the base queries with shipping method, job, item and activity columns. They
 * use left joins, so missing links come back as nulls instead of dropping rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using ModelQueryFactory = VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses.QueryFactory;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	internal partial class OrderTimeBillingRepositoryQueryHelperEx: OrderRepositoryQueryHelperBaseEx<OrderTimeBilling, TimeBillingOrderDto, TimeBillingOrderLineDto>
	{
		/// <summary>
		/// Tax code link and type keyed by record id, reloaded on each GetEntities call. The
		/// indexer in MapLine throws KeyNotFoundException if the id it looks up is absent.
		/// </summary>
		private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;
	
		public OrderTimeBillingRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter): base(requestLogWriter)
		{
		}
	
		protected override IEnumerable<OrderTimeBilling> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
		{
			// A separate adapter is opened only for the tax code lookup and is disposed before the
			// base fetch runs.
			using (var apiAdapter = new ApiAdapter(apiCompanyFile))
			{
				_taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(apiAdapter);
			}
			return base.GetEntities(apiCompanyFile, filterPredicate);
		}
	
		protected override IPredicateExpression ApplyLayoutFilter()
		{
			// A null layout value is coalesced to Item, so orders with no stored layout count as
			// item orders. Only orders explicitly marked TimeBilling pass.
			return new PredicateExpression(Functions.Coalesce(SaleOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Item) == LayoutType.TimeBilling);
		}
	
		protected override Dictionary<int, List<TimeBillingOrderLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
		{
			// Lines are grouped by ParentSaleOrderId, so an order with no lines has no key in the
			// dictionary.
			return adapter
				.FetchQuery<TimeBillingOrderLineDto>(OrderLinesQuery(filterPredicate))
				.GroupBy(l => l.ParentSaleOrderId)
				.ToDictionary(g => g.Key, g => g.ToList());
		}
	
		protected override void MapEntity(OrderTimeBilling entity, TimeBillingOrderDto order,
			IList<TimeBillingOrderLineDto> lines, IList<SubTotalQueryDto> subtotals, SubTotalQueryDto freightLine,
			DateTime currentRegionTime)
		{
			// Copies the time billing header fields straight from the DTO. Only DeliveryIntention
			// needs converting, through MapToDocumentAction.
			entity.Comment = order.Comment;
			entity.DeliveryStatus = order.DeliveryIntention.MapToDocumentAction();
			entity.PromisedDate = order.PromisedDate;
			entity.ShipToAddress = order.ShipToAddress;
			entity.ShippingMethod = order.ShippingMethod;
	
			// The group join with DefaultIfEmpty acts as a left outer join: a line with no
			// matching subtotal is kept with subTotal null. Lines come out in LineNumber order
			// whatever the fetch order.
			entity.Lines =
				(from line in lines
					join subTotal in subtotals on line.RecordId equals subTotal.RecordId into subTotals
					from subTotal in subTotals.DefaultIfEmpty()
					orderby line.LineNumber
					select MapLine(line, subTotal, entity.IsTaxInclusive))
					.ToArray();
		}

		/// <summary>
		/// Builds one API line from a fetched row and its optional subtotal. The tax setting picks
		/// both the rate column and how GetLineTotal computes the total.
		/// </summary>
		private OrderTimeBillingLine MapLine(TimeBillingOrderLineDto orderLineDto, SubTotalQueryDto subTotal,
			bool isTaxInclusive)
		{
			// Rate uses the inclusive or exclusive unit amount, and 0 when that is null. A null
			// TaxCodeId becomes key 0. Job, Item and Activity links are created only when their
			// UID is not null. ShipQuantity fills Units when an item is linked and Hours when an
			// activity is linked. For example, an item line with ShipQuantity 3 gets Units 3 and
			// Hours null.
			var result = new OrderTimeBillingLine
			{
				RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
				Description = orderLineDto.Description,
				Type = orderLineDto.Type.MapToOrderLineType(),
				Date = orderLineDto.Date,
				Rate = isTaxInclusive
					? orderLineDto.UnitAmountInclusive.GetValueOrDefault()
					: orderLineDto.UnitAmount.GetValueOrDefault(),
				Total = GetLineTotal(subTotal, isTaxInclusive),
				TaxCode =
					_taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault())].TaxCodeLink,
				Job = orderLineDto.JobUid == null ? null : new JobLink()
				{
					Name = orderLineDto.JobName,
					Number = orderLineDto.JobNumber,
					UID = orderLineDto.JobUid.GetValueOrDefault()
				},
				Item = orderLineDto.ItemUid == null ? null : new ItemLink()
				{
					Name = orderLineDto.ItemName,
					Number = orderLineDto.ItemNumber,
					UID = orderLineDto.ItemUid.GetValueOrDefault()
				},
				Units = orderLineDto.ItemUid == null ? (decimal?)null : orderLineDto.ShipQuantity,
				Activity = orderLineDto.ActivityUid == null ? null : new ActivityLink()
				{
					Name = orderLineDto.ActivityName,
					UID = orderLineDto.ActivityUid.GetValueOrDefault()
				},
				Hours = orderLineDto.ActivityUid == null ? (decimal?)null : orderLineDto.ShipQuantity
			};
			return result;
		}

		protected override System.Linq.Expressions.Expression<Func<TimeBillingOrderDto>> CombinedExpression()
		{
			// Merges the base order projection with the time billing columns through Combiner, so
			// a single query fills TimeBillingOrderDto.
			var combiner = new Combiner<TimeBillingOrderDto>(base.CombinedExpression(), TimeBillingOrdersExpression());
			return combiner.CombinedExpression;
		}

		protected override IJoinOperand CombinedExpressionRelatedJoins(ModelQueryFactory factory,
			IJoinOperand currentJoinOperand)
		{
			// A left join keeps orders that have no shipping method; their ShippingMethod column
			// is then null.
			return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
				.LeftJoin(factory.ShippingMethod)
				.On(ShippingMethodFields.RecordId == SaleOrderFields.ShippingMethodId);
		}

		protected override System.Linq.Expressions.Expression<Func<TimeBillingOrderLineDto>> CombinedLinesExpression()
		{
			// Does the same merge for lines, adding the time billing line columns to the base line
			// projection.
			var combiner = new Combiner<TimeBillingOrderLineDto>(base.CombinedLinesExpression(),
				ServiceOrdersLinesExpression());
			return combiner.CombinedExpression;
		}

		protected override IJoinOperand CombinedLinesExpressionRelatedJoins(ModelQueryFactory factory,
			IJoinOperand currentJoinOperand)
		{
			// Left joins keep a line that lacks a job, item or activity. Its UID comes back null,
			// and MapLine then leaves that link out.
			return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
				.LeftJoin(factory.Job)
				.On(JobFields.RecordId == SaleOrderLineFields.JobId)
				.LeftJoin(factory.Item)
				.On(ItemFields.RecordId == SaleOrderLineFields.ItemId)
				.LeftJoin(factory.Activity)
				.On(ActivityFields.RecordId == SaleOrderLineFields.ActivityId);
		}
	}
}
