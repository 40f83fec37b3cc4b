/*
 * Supplies the version 2 bill helpers with their queries and leaves the SQL to BillQueries. There
 * is a key lookup limited to purchase bills, the bill list narrowed to the helper's layout, the
 * bill lines, and the last payment dates. Each query passes the helper's AppendODataRelatedJoins
 * into BillQueries and passes the result through AppendODataRelatedWhereFilter. The helper for
 * bills with lines also maps a bill's UID to the record id its printed form is made from.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class BillRepositoryQueryHelperBaseEx<TBill, TBillLine>
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Because PurchaseBill is ANDed in, the UID of any other kind of business event finds
            // nothing. Guid.Parse throws FormatException on text that is not a GUID.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & BillQueries.PurchaseBill);
        }

        /// <summary>The bills of the helper's layout (any, when it has none) that pass the single-entity predicate and the OData filter.</summary>
        private DynamicQuery<BillQueryDto> BillQuery(IPredicate filterPredicate)
        {
            // When BillType is set, the Layout event property is compared with the enum's integer
            // value; when it is unset, null goes to BillQueries in place of a layout predicate.
            var layout = BillType.HasValue ? BillQueries.PropertyValue(EventPropertyKeys.Layout) == (int)BillType.Value : null;
            return AppendODataRelatedWhereFilter(BillQueries.Bills(AppendODataRelatedJoins, filterPredicate, layout));
        }

        /// <summary>The lines of those bills (of the page read when billIdsPredicate is given).</summary>
        private DynamicQuery<BillLineQueryDto> BillLineQuery(IPredicate filterPredicate, IPredicate billIdsPredicate)
        {
            return AppendODataRelatedWhereFilter(BillQueries.Lines(AppendODataRelatedJoins, filterPredicate, billIdsPredicate));
        }

        private DynamicQuery<KeyValuePair<int, DateTime>> BillLastPaymentDateQuery(IPredicate filterPredicate, IPredicate billIdsPredicate)
        {
            // Gives pairs of an int and a DateTime from BillQueries.LastPaymentDates, under the
            // same joins and OData filter as the other queries.
            return AppendODataRelatedWhereFilter(BillQueries.LastPaymentDates(AppendODataRelatedJoins, filterPredicate, billIdsPredicate));
        }
    }

    internal abstract partial class BillWithLinesRepositoryQueryHelperEx<TBill, TLine>
    {
        /// <summary>The bill's record, which its form document is printed from.</summary>
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            // GetPrimaryKeyValue turns the UID text into a record id. The cast throws
            // InvalidCastException for any IApiCompanyFile that is not an ApiCompanyFile.
            var recordId = GetPrimaryKeyValue((ApiCompanyFile)context, id.ToString());

            // A UID that matches no bill gives null rather than a CustomerFormInfo.
            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }
    }
}
