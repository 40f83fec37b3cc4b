/*
 * Builds the XPS document bytes for an amended INB payment summary, leaving the retrieval and
 * rendering to XpsDocumentRepositoryBase4. The constructor creates a fresh query helper,
 * dispatcher and EmployeePaymentSummaryXpsCreator for each instance. GetDocument routes through
 * the three-argument GetXps, which supplies the fixed arguments the base overload needs.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Utilities.Attributes;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    public class EmployeePaymentSummaryINBAmendedRepository :
            XpsDocumentRepositoryBase4<EmployeePaymentSummaryINBAmended, ISAPIEmployeePaymentSummaryService, IEmployeePaymentSummary>
    {
        /// <summary>
        /// Apart from the query helper type, this constructor matches the other payment summary
        /// repositories. The log writer is given to both the base and the creator.
        /// </summary>
        public EmployeePaymentSummaryINBAmendedRepository(IApiRequestLogWriter requestLogWriter) :
            base(new EmployeePaymentSummaryINBAmendedQueryHelper(),
                 null,//use base,
                 requestLogWriter,
                 new XpsCreationDispatcher(),
                 new EmployeePaymentSummaryXpsCreator(new FormDataModelFactoryHelper(), requestLogWriter),
                 FormCategories.PaymentSummary
                 )
        {
        }

        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri)
        {
            // The template type passed is PBIS, where the INB repository passes INB. The -1 and
            // FormSubCategories.None arguments never change.
            return base.GetXps(context, id, uri, -1, FormSubCategories.None, FormTemplateType.PBIS);
        }

        [TraceExecution(VALNEVIK.AccountRight.API.Core.Utilities.Constants.TraceCategories.SessionState)]
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri);
        }
    }
}
