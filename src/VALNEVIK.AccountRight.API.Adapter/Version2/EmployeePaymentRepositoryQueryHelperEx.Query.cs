/*
 * Looks up employee pays, which are the business events whose Type is
 * EmployeePayrollAdviceRepositoryQueryHelper.EmployeePayEventType, in a company file. Pays returns
 * their UIDs as EmployeePayment objects, while PayRecordId and GetCustomerFormInfo map one pay UID
 * to its record ID. Each method opens and disposes its own ApiAdapter for a single fetch.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The pay advice of an employee payment is printed for the pay: its UID is the pay's, and its record the pay's
    /// business event.
    /// </summary>
    internal partial class EmployeePaymentRepositoryQueryHelperEx
    {
        /// <summary>The pays (all, or the one of the UID), in the order they were recorded.</summary>
        private static System.Collections.Generic.List<EmployeePayment> Pays(ApiCompanyFile companyFile, Guid? uid)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BusinessEvent)
                .Select(() => new EmployeePayment { UID = BusinessEventFields.Uid.ToValue<Guid>() })
                .Where(BusinessEventFields.Type == EmployeePayrollAdviceRepositoryQueryHelper.EmployeePayEventType)
                .OrderBy(BusinessEventFields.RecordId.Ascending());
            // A null uid returns every pay in RecordId order. A given uid narrows the result to
            // the pay with that UID, giving an empty list if none matches.
            if (uid != null)
                query.AndWhere(BusinessEventFields.Uid == uid.Value);
            using (var adapter = new ApiAdapter(companyFile))
            {
                return adapter.FetchQuery(query);
            }
        }

        private static int? PayRecordId(ApiCompanyFile companyFile, Guid uid)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BusinessEvent)
                .Select(() => BusinessEventFields.RecordId.ToValue<int>())
                .Where(BusinessEventFields.Uid == uid & BusinessEventFields.Type == EmployeePayrollAdviceRepositoryQueryHelper.EmployeePayEventType);
            using (var adapter = new ApiAdapter(companyFile))
            {
                // Casting to int? before FirstOrDefault makes a missing pay yield null rather than
                // 0, which could otherwise be taken for a record ID.
                return adapter.FetchQuery(query).Cast<int?>().FirstOrDefault();
            }
        }

        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BusinessEvent)
                .Select(() => BusinessEventFields.RecordId.ToValue<int>())
                .Where(BusinessEventFields.Uid == id & BusinessEventFields.Type == EmployeePayrollAdviceRepositoryQueryHelper.EmployeePayEventType);

            // The cast to ApiCompanyFile throws InvalidCastException when context is another
            // IApiCompanyFile implementation.
            using (var adapter = new ApiAdapter((ApiCompanyFile)context))
            {
                // Pairs the pay's record ID with the template name. With no matching pay of the
                // employee pay type, FirstOrDefault returns null.
                return adapter.FetchQuery(query)
                    .Select(recordId => new CustomerFormInfo { RecordId = recordId, PrintedForm = templateName })
                    .FirstOrDefault();
            }
        }
    }
}
