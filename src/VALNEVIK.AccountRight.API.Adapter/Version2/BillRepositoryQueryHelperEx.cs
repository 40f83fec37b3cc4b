/*
 * Specialises the shared bill query helper for bills read without their lines. MapLines does
 * nothing, BillType gives no layout filter, and CanPageInSql returns true so paging can run in the
 * database query.
 */
using System.Collections.Generic;
using System.Web.UI;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class BillRepositoryQueryHelperEx : BillRepositoryQueryHelperBaseEx<Bill, BillLine>
    {
        public BillRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        protected override void MapLines(Bill invoice, IList<BillLineQueryDto> lines)
        {
            //nothing to do here;
        }

        protected override BillLayoutType? BillType => null;

        protected override bool CanPageInSql => true;
    }
}
