/*
 * Serves employee payment records as XPS document bytes. The base class reads them through an
 * employee payment query helper and renders them with an employee payment XPS creator under the
 * ReceiptsAU form category. GetDocument goes through a local GetXps overload that supplies the
 * remaining arguments of the base rendering call.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Core.Interfaces;

using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using System;
using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EmployeePaymentRepository : XpsDocumentRepositoryBase4<EmployeePayment, ISAPIEmployeePaymentEventService, IEmployeePaymentEvent>, IGetDocument<IApiCompanyFile>
    {
        /// <summary>
        /// Passes null as the command helper, so only the reading and rendering collaborators are
        /// supplied.
        /// </summary>
        public EmployeePaymentRepository(IApiRequestLogWriter requestLogWriter)
            : base(new EmployeePaymentRepositoryQueryHelperEx(), null, requestLogWriter,
                new XpsCreationDispatcher(),
                new EmployeePaymentXpsCreator(new FormDataModelFactoryHelper(), requestLogWriter),
                FormCategories.ReceiptsAU)
        {
        }

        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Sends -1 as the layout value and the enum defaults for subcategory and template,
            // where the purchase quote repositories send specific values.
            return GetXps(context, id, uri, -1, default(FormSubCategories),
                default(FormTemplateType));
        }

        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri);
        }
    }
}
