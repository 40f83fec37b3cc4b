/*
 * Builds PDF bytes for one record of a form category. It validates the layout, looks up the
 * customer form information and first tries template-based generation through the form service,
 * returning that output directly when the service can produce it. Otherwise it creates XPS through
 * the dispatcher, converts it to PDF and may append a payment details page decided by
 * FormAppendixTemplatePolicy. The converter and appendix composer are created on first read unless
 * set first through their internal setters. Failures are mapped to not-found, validation or
 * unexpected-error exceptions depending on the step that fails.
 */
using System;
using System.Net.Http;
using AggregateException = System.AggregateException;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.FormAppendix;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Forms;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Composition;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Forms;
using VALNEVIK.Huxley.API.Services.Forms;
using NLog;
using IDocumentConverter = VALNEVIK.Huxley.VersionIndependent.Utilities.Forms.IDocumentConverter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Shared PDF document generation used by the XPS document repositories.
    /// </summary>
    /// <typeparam name="TApiEntity"></typeparam>
    public class XpsDocumentRepositoryCommon<TApiEntity> : ReadableRepositoryEx<TApiEntity> where TApiEntity : class, IEntityUid
    {
        private readonly FormCategories _formCategories;
        private readonly IXpsCreationDispatcher _xpsCreationDispatcher;
        /// <summary>
        /// Passed to FormAppendixTemplatePolicy together with the category and subcategory. It
        /// cannot turn on an appendix that the policy rejects for that category.
        /// </summary>
        private readonly bool _includePaymentDetailsAppendix;
        /// <summary>
        /// Stays null until DocumentConverter is first read or set.
        /// </summary>
        private IDocumentConverter _documentConverter;
        private IFormAppendixPdfComposer _formAppendixPdfComposer;

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="queryHelper"></param>
        /// <param name="requestLogWriter"></param>
        /// <param name="xpsCreationDispatcher"></param>
        /// <param name="xpsCreator"></param>
        /// <param name="formCategories"></param>
        public XpsDocumentRepositoryCommon(IQueryHelperEx<TApiEntity> queryHelper, IApiRequestLogWriter requestLogWriter, IXpsCreationDispatcher xpsCreationDispatcher, IXpsCreator xpsCreator, FormCategories formCategories) : this(queryHelper, requestLogWriter, xpsCreationDispatcher, xpsCreator, formCategories, includePaymentDetailsAppendix: true) { }

        /// <summary>
        /// The default constructor with optional configuration for whether to include the payment details appendix page (default true for backward compatibility).
        /// </summary>
        public XpsDocumentRepositoryCommon(IQueryHelperEx<TApiEntity> queryHelper, IApiRequestLogWriter requestLogWriter, IXpsCreationDispatcher xpsCreationDispatcher, IXpsCreator xpsCreator, FormCategories formCategories, bool includePaymentDetailsAppendix)
            : base(queryHelper, requestLogWriter)
        {
            _xpsCreationDispatcher = xpsCreationDispatcher;
            // The obsolete property is still read in GetXps, where its CreateXps method is handed
            // to the dispatcher as the XPS builder.
            XpsCreator = xpsCreator;
            _formCategories = formCategories;
            _includePaymentDetailsAppendix = includePaymentDetailsAppendix;
        }

        [Obsolete("Use XpsCreator in VALNEVIK.Huxley.VersionIndependent.Utilities.Xps", false)]
        public IXpsCreator XpsCreator { get; }

        public IDocumentConverter DocumentConverter
        {
            // Creates the default converter on the first read and reuses it afterwards, so a
            // converter set before that read replaces the default.
            get => _documentConverter ?? (_documentConverter = new DocumentConverter());
            internal set => _documentConverter = value;
        }

        public IFormAppendixPdfComposer FormAppendixPdfComposer
        {
            // Follows the same create-on-first-read rule as DocumentConverter.
            get => _formAppendixPdfComposer ?? (_formAppendixPdfComposer = new FormAppendixPdfComposer());
            internal set => _formAppendixPdfComposer = value;
        }

        /// <summary>
        /// Order matters here: layout check, form info lookup, template service attempt, legacy XPS
        /// creation, conversion, then appendix. An early return from the service skips the later
        /// steps.
        /// </summary>
        public byte[] GetXps(IApiCompanyFile context, Guid id, Uri uri, int layoutType, FormSubCategories formSubcategory, FormTemplateType defaultTemplate)
        {
            // check for pdf layout validation
            if (!PdfLayoutValidator.Validate(GetLayoutType(context, id), (LayoutType)layoutType))
            {
                // GetLayoutType here returns -1 for every record, so whether this throws depends
                // only on how Validate treats that value against the requested layout.
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.NotFoundByIds);
            }

            // Reads the templateName query value. NameValueCollection.Get returns null when the
            // key is absent, and null then flows into the lookup and the service calls.
            var templateName = uri.Maybe(u => u.ParseQueryString().Get("templateName"));
            // Casting requires the context to be an ApiCompanyFile; any other IApiCompanyFile
            // implementation throws InvalidCastException here.
            var companyFile = ((ApiCompanyFile)context).CompanyFile;
            
            byte[] xpsBytes;
            CustomerFormInfo customerFormInfo = GetQueryHelper().GetCustomerFormInfo(context, id, templateName);
            ApiCompanyFile apiContext = (ApiCompanyFile)context;

            if (customerFormInfo == null)
            {
                // A record with no customer form information is reported as not found before any
                // generation starts.
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.NotFoundByIds);
            }

            try
            {
                var appFormService = apiContext.CreateService<IFormService>();
                var categoryName = FormTypesUtil.GetCategoryName(_formCategories);
                var subCategoryName = FormTypesUtil.GetSubCategoryName(formSubcategory);
	            // When the service accepts the template, its output is returned as is, without the
	            // XPS conversion or the payment details appendix.
	            if (appFormService.CanGenerateForm(templateName, categoryName, subCategoryName))
	            {
		            var helper = new FormInputHelper();
		            IFormInput formInput = helper.CreateFormInput(customerFormInfo.RecordId, _formCategories, formSubcategory, templateName, uri);
		            // Copies the request's correlation id so that the form service's work can be
		            // tied to this API request.
		            formInput.CorrelationId = RequestLogWriter.ApiRequestContext.CorrelationId;
					return appFormService.GetForm(formInput);
	            }            
            }
            catch (System.IO.FileNotFoundException)
            {
                // Legacy form api throws a FileNotFoundException when a usable template cannot be found.
                // Just fall through and rely on the built-in legacy forms.
            }
            catch (HuxleyServiceException ex)
            {
                // Only exception code 50045 becomes an InvalidTemplateName validation error; every
                // other code is wrapped as an unexpected error.
                if ((int)ex.ExceptionCode == 50045)
                {
                    const string resultMessage = "Template not found";
                    const string resultDetailst = "";

                    var result = new ValidationResult(ValidationErrorCodes.InvalidTemplateName, resultDetailst, Severity.Error, resultMessage);

                    throw new ValidationException(new[] { result });
                }
                throw new AccountRightApiUnexpectedExceptionException(ex);
            }
            catch (Exception ex)
            {
                // turn everything else into a server error
                throw new AccountRightApiUnexpectedExceptionException(ex);
            }

            // Stays null unless the stored layout matches the requested one. For example, a stored
            // 2 and a requested 2 use PrintedForm, while a stored null or 1 passes null to the
            // dispatcher.
            string printedForm = null;

            // Is the printed form we will be using in the layout we are requesting?
            if (customerFormInfo.LayoutType != null && customerFormInfo.LayoutType.Value == layoutType)
            {
                printedForm = customerFormInfo.PrintedForm;
            }

            try
            {
                // Passes XpsCreator.CreateXps as a method group, so the dispatcher decides when
                // and with what arguments the XPS is built.
                xpsBytes = _xpsCreationDispatcher.CreateXps(XpsCreator.CreateXps, templateName, printedForm, _formCategories, formSubcategory, defaultTemplate, companyFile, customerFormInfo.RecordId, id, RequestLogWriter);
            }
            catch (AccountRightApiBaseException ex)
            {
                RequestLogWriter?.LogError(LogLevel.Fatal, "-=[PDF]=- GetXPS (create) AccountRightApiBaseException", ex);
                // A bare throw keeps API exceptions, with their original stack, for upstream
                // mapping; other exceptions are logged and wrapped in AggregateException.
                throw;
            }
            catch (Exception ex)
            {
                RequestLogWriter?.LogError(LogLevel.Fatal, "-=[PDF]=- GetXPS (create) Exception", ex);
                throw new AggregateException(ex);
            }

            byte[] pdfBytes;
            try
            {
                // Uses the lazily created or injected converter, and the same instance is later
                // passed to the appendix composer.
                pdfBytes = DocumentConverter.ConvertXpsToPdf(xpsBytes);
            }
            catch (Exception ex)
            {
                RequestLogWriter?.LogError(LogLevel.Fatal, "-=[PDF]=- GetXPS (convert) Exception", ex);
                throw new AggregateException(ex);
            }

            // The appendix step gets the record id from the form info and the requested id as the
            // invoice uid.
            return AppendAdditionalPage(apiContext, templateName, formSubcategory, customerFormInfo.RecordId, id, pdfBytes);
        }

        public LayoutType GetLayoutType(IApiCompanyFile context, Guid id)
        {
            // Casts -1 to LayoutType for every context and id, without reading any data.
            return (LayoutType)(-1);
        }

        private ICustomerFormQueryHelper<TApiEntity> GetQueryHelper()
        {
            // The query helper given to the constructor must also implement
            // ICustomerFormQueryHelper; otherwise the first GetXps throws InvalidCastException
            // here.
            return (ICustomerFormQueryHelper<TApiEntity>)QueryHelper;
        }

        private byte[] AppendAdditionalPage(ApiCompanyFile apiCompanyFile, string templateName, FormSubCategories formSubcategory, int recordId, Guid invoiceUid, byte[] pdfBytes)
        {
            if (!FormAppendixTemplatePolicy.AllowsAppendix(_formCategories, formSubcategory, _includePaymentDetailsAppendix))
            {
                // When the policy declines, the converted PDF is returned unchanged and no
                // appendix services are created.
                return pdfBytes;
            }

            var appendixDataService = apiCompanyFile.CreateService<IFormAppendixDataService>();
            var formService = apiCompanyFile.CreateService<IFormService>();

            // The main PDF is passed along with the PaymentDetails template type and freshly
            // created appendix data and form services.
            return FormAppendixPdfComposer.Compose(
                pdfBytes,
                recordId,
                templateName,
                FormTemplateType.PaymentDetails,
                appendixDataService,
                formService,
                DocumentConverter,
                invoiceUid);
        }
    }
}
