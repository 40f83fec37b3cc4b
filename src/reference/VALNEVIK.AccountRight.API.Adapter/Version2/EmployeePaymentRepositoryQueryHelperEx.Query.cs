using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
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
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BusinessEvent)
                .Select(() => BusinessEventFields.RecordId.ToValue<int>())
                .Where(BusinessEventFields.Uid == id & BusinessEventFields.Type == EmployeePayrollAdviceRepositoryQueryHelper.EmployeePayEventType);

            using (var adapter = new ApiAdapter((ApiCompanyFile)context))
            {
                return adapter.FetchQuery(query)
                    .Select(recordId => new CustomerFormInfo { RecordId = recordId, PrintedForm = templateName })
                    .FirstOrDefault();
            }
        }
    }
}
