namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    using System;
    using System.Web.Http.OData.Query;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.RF.API.FormTemplates;
    using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
    using FormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;

    /// <summary>
    /// The employee payment summary amended repository.
    /// </summary>
    public class EmployeePaymentSummaryLHAmendedRepository :
        XpsDocumentRepositoryBase4<EmployeePaymentSummaryLHAmended,
            ISAPIEmployeePaymentSummaryService,
            IEmployeePaymentSummary>, IGetDocument<IApiCompanyFile>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmployeePaymentSummaryLHAmendedRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">The request log writer.</param>
        public EmployeePaymentSummaryLHAmendedRepository(IApiRequestLogWriter requestLogWriter)
            : base(
                new EmployeePaymentSummaryLHAmendedQueryHelper(),
                null,
                requestLogWriter,
                new XpsCreationDispatcher(),
                new EmployeePaymentSummaryXpsCreator(new FormDataModelFactoryHelper(), requestLogWriter),
                FormCategories.LodgementHistory)
        {
        }

        /// <summary>
        /// Gets the XPS document
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="id">The id</param>
        /// <param name="uri">the absolute uri</param>
        /// <returns>The bytes of the XPS</returns>
        protected byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri)
        {
            // The template type is the only thing separating this from
            // EmployeePaymentSummaryLHRepository, which calls the same overload with identical
            // other arguments. Changing the template here changes the layout of the amended
            // summary only.
            return this.GetXps(context, id, uri, -1, FormSubCategories.None, FormTemplateType.EmployeePaymentSummaryLHAmended);
        }

        /// <summary>
        /// Always served as XPS bytes through the template set above. Lookup of the record goes
        /// through the amended query helper passed to the base constructor.
        /// </summary>
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            return GetXps(context, id, uri);
        }
    }
}
