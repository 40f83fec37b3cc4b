/*
 * Reads professional-layout purchase orders from the database with LLBLGen QuerySpec and maps the
 * rows to API entities. GetEntities first loads the account and tax code link dictionaries, which
 * MapLine later reads by key. The base query is narrowed by ApplyLayoutFilter. The header and line
 * projections are extended with extra fields and left joins to shipping methods and jobs. Lines
 * are grouped per parent order, and then each line is matched with its subtotal row in MapEntity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version1;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using static SD.LLBLGen.Pro.QuerySpec.Functions;
using AccountLink = VALNEVIK.AccountRight.API.Version2.Contracts.AccountLink;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PurchaseOrderProfessionalRepositoryQueryHelperEx : PurchaseOrderRepositoryQueryHelperBaseEx<PurchaseOrderProfessional, PurchaseOrderProfessionalDto, PurchaseOrderProfessionalLineDto>
    {
        /// <summary>
        /// Filled by GetEntities on each call; MapLine indexes them, so they must be loaded before
        /// any line is mapped.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public PurchaseOrderProfessionalRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override OrderLayoutType? PurchaseOrderType => OrderLayoutType.Professional;

        protected override IEnumerable<PurchaseOrderProfessional> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // The adapter is disposed before the base query runs, so the links are held as
                // plain dictionaries.
                _accountLinks = adapter.GetAccountLinks();
                _taxCodeLinks = adapter.GetTaxCodeLinks();
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // A null layout coalesces to Product and fails the equality, so the IsNull branch is
            // what keeps orders with no layout value. For example, null keeps the row through the
            // second clause, while a stored Product value fails both clauses and is dropped.
            return new PredicateExpression(Coalesce(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Product) == LayoutType.Professional)
                .Or(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout).IsNull());
        }

        protected override Dictionary<int, List<PurchaseOrderProfessionalLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // Orders with no lines get no key in the result.
            return adapter.FetchQuery<PurchaseOrderProfessionalLineDto>(OrderLinesQuery(filterPredicate))
                .GroupBy(l => l.ParentPurchaseOrderId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(PurchaseOrderProfessional entity, PurchaseOrderProfessionalDto order, IList<PurchaseOrderProfessionalLineDto> lines, IList<PurchaseOrderLineQueryDto> subtotals, PurchaseOrderLineQueryDto freightLine)
        {
            entity.Comment = order.Comment;
            entity.OrderDeliveryStatus = order.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = order.PromisedDate;

            // This is a left join: a line with no matching subtotal row gets a null subtotal. The
            // lines are returned in LineNumber order.
            var mappedOrderLines = from line in lines
                join subtotal in subtotals on line.RecordId equals subtotal.RecordId into ps
                from p in ps.DefaultIfEmpty()
                orderby line.LineNumber
                select MapLine(line, p, entity.IsTaxInclusive);

            entity.Lines = mappedOrderLines.ToArray();
        }

        private PurchaseOrderProfessionalLine MapLine(PurchaseOrderProfessionalLineDto orderLineDto, PurchaseOrderLineQueryDto subTotal, bool isTaxInclusive)
        {
            // A null AccountId or TaxCodeId becomes key 0 through GetValueOrDefault, so that key
            // must exist in the link dictionary or the indexer throws.
            return new PurchaseOrderProfessionalLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                Date = orderLineDto.Date,
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[orderLineDto.AccountId.GetValueOrDefault()],
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault())].TaxCodeLink,
                Job = orderLineDto.JobUid.HasValue
                ? new JobLink
                {
                    Name = orderLineDto.JobName,
                    Number = orderLineDto.JobNumber,
                    UID = orderLineDto.JobUid.Value
                } : null
            };
        }

        protected override Expression<System.Func<PurchaseOrderProfessionalDto>> CombinedExpression()
        {
            // Merges the base header projection with the fields from ServiceOrdersExpression into
            // one projection.
            var combiner = new Combiner<PurchaseOrderProfessionalDto>(base.CombinedExpression(), ServiceOrdersExpression());
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join, so orders without a shipping method are still returned.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.ShippingMethod).On(ShippingMethodFields.RecordId == PurchaseOrderFields.ShippingMethodId);
        }

        protected override Expression<System.Func<PurchaseOrderProfessionalLineDto>> CombinedLinesExpression()
        {
            var combiner = new Combiner<PurchaseOrderProfessionalLineDto>(base.CombinedLinesExpression(), ServiceOrdersLinesExpression());
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join, so lines without a job are kept with a null JobUid, and MapLine then
            // leaves Job null.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job).On(JobFields.RecordId == PurchaseOrderLineFields.JobId);
        }
    }
}
