/*
 * Looks up whether one bill has been reversed. GetEntities builds a query from the filter
 * predicate, runs it against the company file through an ApiAdapter, and maps the first returned
 * row to a single BillReverseInfo. GetSingleEntityPredicate supplies the per-UID filter by
 * matching the Uid of the business event read under the original-bill alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class BillReverseInfoQueryHelperEx : QueryHelperEx<BillReverseInfo>
    {
        private const string OriginalBillAlias = "be1";
        private const string ReversingBillAlias = "be2";
        public BillReverseInfoQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }
        protected override IEnumerable<BillReverseInfo> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            var query = BillReverseInfoQuery(filterPredicate);
            List<BillReverseInfoDto> dtos;
            // The rows are fetched into a list inside the using block, so the adapter can be
            // disposed before mapping starts.
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                dtos = apiAdapter.FetchQuery<BillReverseInfoDto>(query);
            }

            if (!dtos.Any())
                return Enumerable.Empty<BillReverseInfo>();

            // Only the first row is mapped and any further rows are ignored, so the result holds
            // at most one item.
            var billDto = dtos.First();
            return new List<BillReverseInfo>()
            {
                new BillReverseInfo()
                {
                    // A null and a Guid.Empty reversing UID both mean not reversed. With
                    // Guid.Empty, ReversingBillUid becomes null and BillIsReversed false; with any
                    // other GUID, the GUID is kept and BillIsReversed is true.
                    UID = billDto.BillUid,
                    RowVersion = billDto.ChangeCtr.ToLong(),
                    ReversingBillUid = (billDto.ReversingBillUid == null || billDto.ReversingBillUid == Guid.Empty)
                        ? null
                        : billDto.ReversingBillUid,
                    BillIsReversed = !(billDto.ReversingBillUid == null || billDto.ReversingBillUid == Guid.Empty)
                }
            };

        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotImplementedException();
        }

        protected override IPredicate GetSingleEntityPredicate(Guid uid)
        {
            return BusinessEventFields.Uid.Source(OriginalBillAlias) == uid;
        }
    }
}
