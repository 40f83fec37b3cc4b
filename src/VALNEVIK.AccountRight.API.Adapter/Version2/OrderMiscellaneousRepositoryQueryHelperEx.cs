/*
 * Reads miscellaneous-layout sale orders and maps them to OrderMiscellaneous entities on top of
 * the shared order query helper. GetEntities first loads account and tax-code link lookups into
 * two fields and then hands off to the base query. MapLine reads those fields, so line mapping
 * depends on that load having run first. The layout filter narrows which orders are read, and the
 * line query gains a job join. Fetched lines are grouped by parent order, and each order's lines
 * are then paired with their subtotals and mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderMiscellaneousRepositoryQueryHelperEx :
        OrderRepositoryQueryHelperBaseEx<OrderMiscellaneous, MiscellaneousOrderDto, MiscellaneousOrderLineDto>
    {
        /// <summary>
        /// Keyed by account record id and refilled on each GetEntities call; MapLine indexes it
        /// with the line's AccountId.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;
        /// <summary>
        /// Keyed by tax code id and refilled on each GetEntities call; MapLine indexes it with the
        /// id from the line's matched subtotal.
        /// </summary>
        private Dictionary<int, Dto.TaxCodeLinkAndType> _taxCodeLinks;

        public OrderMiscellaneousRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IEnumerable<OrderMiscellaneous> GetEntities(Common.ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // The lookups use their own adapter, which is disposed before base.GetEntities runs.
            using (var adapter = new Common.ApiAdapter(apiCompanyFile))
            {
                _accountLinks = Dto.AdapterLinkHelpers.GetAccountLinks(adapter);
                _taxCodeLinks = Dto.AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // An order with no layout value coalesces to Service and fails the comparison, so only
            // orders whose stored layout is Miscellaneous pass.
            return new PredicateExpression
            {
                Functions.Coalesce(SaleOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Service) == LayoutType.Miscellaneous
            };
        }

        protected override Dictionary<int, List<MiscellaneousOrderLineDto>> FetchOrderLines(IPredicate filterPredicate,
            Common.ApiAdapter adapter)
        {
            var lines = adapter.FetchQuery(OrderLinesQuery(filterPredicate));

            // Keyed by parent order id, so an order with no lines gets no entry rather than an
            // empty list.
            return lines.GroupBy(l => l.ParentSaleOrderId).ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(OrderMiscellaneous entity, MiscellaneousOrderDto order,
            IList<MiscellaneousOrderLineDto> lines, IList<SubTotalQueryDto> subtotals, SubTotalQueryDto freightLine, DateTime currentRegionTime)
        {
            entity.Comment = order.Comment;
            entity.DeliveryStatus = Extensions.MapToDocumentAction(order.DeliveryIntention);
            entity.PromisedDate = order.PromisedDate;
            // The left join keeps a line that has no subtotal with the same RecordId, pairing it
            // with null, and the output is sorted by LineNumber whatever order the query returned.
            var miscLines = from l in lines
                            join p in subtotals on l.RecordId equals p.RecordId into ps
                            from p in ps.DefaultIfEmpty()
                            orderby l.LineNumber
                            select MapLine(l, p, entity.IsTaxInclusive);

            entity.Lines = miscLines.ToArray();

            // Both freight fields are set to null whatever the freightLine argument holds.
            entity.FreightTaxCode = null;
            entity.Freight = null;
        }

        private OrderMiscellaneousLine MapLine(MiscellaneousOrderLineDto orderLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive)
        {
            // A null AccountId becomes 0, and an id absent from _accountLinks makes the indexer
            // throw KeyNotFoundException; the tax code is looked up from the subtotal's TaxCodeId,
            // not from the line itself, and Job stays null when JobUid is null.
            return new OrderMiscellaneousLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[orderLineDto.AccountId.GetValueOrDefault()],
                Job = orderLineDto.JobUid == null ? null : new JobLink() { Name = orderLineDto.JobName, Number = orderLineDto.JobNumber, UID = orderLineDto.JobUid.GetValueOrDefault() },
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault())].TaxCodeLink,
            };
        }

        protected override Expression<Func<MiscellaneousOrderDto>> CombinedExpression()
        {
            // Passes the base order projection and the miscellaneous-specific projection to
            // Combiner and returns its combined expression.
            return new Combiner<MiscellaneousOrderDto>(base.CombinedExpression(),
                MiscellaneousOrdersExpression()
            ).CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // Miscellaneous order headers need no joins beyond the base ones.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand);
        }

        protected override Expression<Func<MiscellaneousOrderLineDto>> CombinedLinesExpression()
        {
            return new Combiner<MiscellaneousOrderLineDto>(base.CombinedLinesExpression(),
                MiscellaneousOrdersLinesExpression()
            ).CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join, so lines with no job are still returned; for such lines MapLine sets
            // Job to null when JobUid is null.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job)
                    .On(JobFields.RecordId == SaleOrderLineFields.JobId);
        }
    }
}
