/*
 * Reports whether a purchase order, or the business event it was converted into, has been
 * reversed. GetEntities builds a query from the filter predicate, fetches rows through an
 * ApiAdapter, and maps the first row to a single PurchaseOrderReverseInfo. MapStatus and
 * MapEventType turn the numeric status and event type into enum names. GetSingleEntityPredicate
 * filters on the purchase order's Uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PurchaseOrderReverseInfoQueryHelperEx: QueryHelperEx<PurchaseOrderReverseInfo>
    {
        private const string OriginalBillAlias = "be1";
        private const string ReversingBillAlias = "be2";
        public PurchaseOrderReverseInfoQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter){}

        protected override IEnumerable<PurchaseOrderReverseInfo> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
                   var query = PurchaseOrderReverseInfoQuery(filterPredicate);
            List<PurchaseOrderReverseInfoDto> dtos;
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                dtos = apiAdapter.FetchQuery<PurchaseOrderReverseInfoDto>(query);
            }

            // No rows gives an empty sequence; otherwise only the first row is mapped and the rest
            // are ignored.
            if (!dtos.Any())
                return Enumerable.Empty<PurchaseOrderReverseInfo>();

            var purchaseOrdersDto = dtos.First();
            return new List<PurchaseOrderReverseInfo>()
            {
                new PurchaseOrderReverseInfo()
                {
                    // Null or Guid.Empty event UIDs become null. ConvertedBillIsReversed is true
                    // whenever a reversing event UID is present. Without one, it falls back to the
                    // status code, so status 2 gives true and status 1 gives false.
                    UID = purchaseOrdersDto.PurchaseOrderUid,
                    RowVersion = purchaseOrdersDto.ChangeCtr.ToLong(),
                    PurchaseOrderStatus = MapStatus(purchaseOrdersDto.PurchaseOrderStatus),  
                    ConvertedEventUid = (purchaseOrdersDto.ConvertedBusinessEventUid == null || purchaseOrdersDto.ConvertedBusinessEventUid == Guid.Empty) ? (Guid?)null : purchaseOrdersDto.ConvertedBusinessEventUid,
                    ConvertedEventType = MapEventType(purchaseOrdersDto.ConvertedBusinessEventType),
                    ReversingEventUid = (purchaseOrdersDto.ReversingBusinessEventUid == null || purchaseOrdersDto.ReversingBusinessEventUid == Guid.Empty) ? (Guid?)null : purchaseOrdersDto.ReversingBusinessEventUid,
                    ConvertedBillIsReversed = (purchaseOrdersDto.ReversingBusinessEventUid == null || purchaseOrdersDto.ReversingBusinessEventUid == Guid.Empty) ? purchaseOrdersDto.PurchaseOrderStatus == 2 : true
                }
            };
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotImplementedException();
        }

        protected override IPredicate GetSingleEntityPredicate(Guid uid)
        {
            return PurchaseOrderFields.Uid == uid;
        }

        /// <summary>
        /// Casting an int to an enum does not fail, so a number with no matching
        /// PurchaseOrderStatus member comes back as its digits; for example, 99 gives "99".
        /// </summary>
        private static string MapStatus(int status)
        {
            return ((VALNEVIK.Huxley.API.Entities.PurchaseOrderStatus)status).ToString();
        }
        /// <summary>
        /// Applies the same cast-and-name step to the converted event type, using
        /// BusinessEventOfType.
        /// </summary>
        private static string MapEventType(int eventType)
        {
            return ((BusinessEventOfType)eventType).ToString();
        }
    }
}
