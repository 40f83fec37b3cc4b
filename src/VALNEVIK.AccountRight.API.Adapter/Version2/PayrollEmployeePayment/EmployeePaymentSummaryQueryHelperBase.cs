using System;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    /// <summary>
    /// The query part of the repositories of a payment summary's forms. A form is read as the summary's UID (an
    /// EmployeePaymentSummary row, as the payment summary report links it), and its document prints that row. The forms of an amended summary print amended summaries only, the others original ones only; the
    /// termination payment forms print the summaries of employees whose employment has ended only.
    /// </summary>
    public abstract class EmployeePaymentSummaryQueryHelperBase<T> where T : IEntityUid, new()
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

        /// <summary>The summaries this form prints.</summary>
        public IQueryable<T> GetEntities(ApiCompanyFile apiCompanyFile, ODataQueryOptions options = null)
        {
            return Fetch(apiCompanyFile, SummariesQuery(() => EmployeePaymentSummaryFields.Uid.ToValue<Guid>()))
                .Select(uid => new T { UID = uid }).ToList().AsQueryable();
        }

        /// <summary>The summary of the UID when this form prints it; null otherwise.</summary>
        public T GetEntity(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options = null)
        {
            return GetRecordId(apiCompanyFile, id).HasValue ? new T { UID = id } : default(T);
        }

        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            var recordId = GetRecordId((ApiCompanyFile)context, id);

            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }

        private int? GetRecordId(ApiCompanyFile apiCompanyFile, Guid uid)
        {
            var query = SummariesQuery(() => EmployeePaymentSummaryFields.RecordId.ToValue<int>());
            query.AndWhere(EmployeePaymentSummaryFields.Uid == uid);
            return Fetch(apiCompanyFile, query).Select(recordId => (int?)recordId).FirstOrDefault();
        }

        /// <summary>The summaries of this form (amended or original; of employees who left, for a termination form).</summary>
        private DynamicQuery<TValue> SummariesQuery<TValue>(System.Linq.Expressions.Expression<Func<TValue>> projection)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.EmployeePaymentSummary
                    .InnerJoin(factory.EmployeePayrollDetail).On(EmployeePayrollDetailFields.RecordId == EmployeePaymentSummaryFields.EmployeePayrollDetailId))
                .Select(projection)
                .Where(EmployeePaymentSummaryFields.IsAmended == _amended);
            if (_terminatedOnly)
            {
                query.AndWhere(EmployeePayrollDetailFields.TerminationDate.IsNotNull());
            }

            return query;
        }

        private static System.Collections.Generic.List<TValue> Fetch<TValue>(ApiCompanyFile apiCompanyFile, DynamicQuery<TValue> query)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                return adapter.FetchQuery(query);
            }
        }
    }
}
