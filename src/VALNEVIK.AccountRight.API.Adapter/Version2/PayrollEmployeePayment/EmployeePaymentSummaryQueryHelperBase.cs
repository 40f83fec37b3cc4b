using System;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    /// <summary>
    /// The query part of the repositories of a payment summary's forms. A payment summary is served as its forms (documents)
    /// only: the UID is the summary's (an EmployeePaymentSummary row, as the payment summary report links it), and the form
    /// prints that row. The forms of an amended summary print amended summaries only, the others original ones only; the
    /// termination payment forms print the summaries of employees whose employment has ended only.
    /// </summary>
    public abstract class EmployeePaymentSummaryQueryHelperBase<T>
    {
        private readonly bool _amended;
        private readonly bool _terminatedOnly;

        protected EmployeePaymentSummaryQueryHelperBase(bool amended, bool terminatedOnly)
        {
            _amended = amended;
            _terminatedOnly = terminatedOnly;
        }

        public int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            return Guid.TryParse(surrogateKey, out var uid) ? GetRecordId(accountRightCompanyFile, uid) : null;
        }

        /// <summary>
        /// Payment summaries are served as documents only.
        /// </summary>
        public IQueryable<T> GetEntities(ApiCompanyFile apiCompanyFile, ODataQueryOptions options = null)
        {
            throw new ResourceNotSupportedException();
        }

        /// <summary>
        /// Payment summaries are served as documents only.
        /// </summary>
        public T GetEntity(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options = null)
        {
            throw new ResourceNotSupportedException();
        }

        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            var recordId = GetRecordId((ApiCompanyFile)context, id);

            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }

        private int? GetRecordId(ApiCompanyFile apiCompanyFile, Guid uid)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.EmployeePaymentSummary
                    .InnerJoin(factory.EmployeePayrollDetail).On(EmployeePayrollDetailFields.RecordId == EmployeePaymentSummaryFields.EmployeePayrollDetailId))
                .Select(() => EmployeePaymentSummaryFields.RecordId.ToValue<int>())
                .Where(EmployeePaymentSummaryFields.Uid == uid & EmployeePaymentSummaryFields.IsAmended == _amended);
            if (_terminatedOnly)
            {
                query.AndWhere(EmployeePayrollDetailFields.TerminationDate.IsNotNull());
            }

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                return adapter.FetchQuery(query).Select(recordId => (int?)recordId).FirstOrDefault();
            }
        }
    }
}
