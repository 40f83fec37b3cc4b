/*
 * Builds the invoice email content for the API by looking up an invoice through a filter
 * predicate. It combines the company's custom invoice email text with its preference for putting
 * the invoice number in the email. GetSingleEntityPredicate turns a requested UID into a
 * BusinessEvent Uid predicate. GetEntities runs the invoice-info query with that predicate, then
 * asks the custom email content and company preferences services. The adapter factory lets callers
 * replace how the data adapter is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Entities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class InvoiceEmailContentRepositoryQueryHelperEx : QueryHelperEx<EmailContent>
    {
        private readonly Func<ApiCompanyFile, IApiAdapter> _apiAdapterFactory;

        public InvoiceEmailContentRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : this(
            requestLogWriter,
            apiCompanyFile => new ApiAdapter(apiCompanyFile))
        {
        }

        /// <summary>
        /// The factory is called once per GetEntities call, and the adapter it returns is disposed
        /// there.
        /// </summary>
        internal InvoiceEmailContentRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter,
            Func<ApiCompanyFile, IApiAdapter> apiAdapterFactory) : base(requestLogWriter)
        {
            _apiAdapterFactory = apiAdapterFactory;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return null;
        }

        protected override IEnumerable<EmailContent> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            KeyValuePair<Guid, int> invoicePair;
            using (var apiAdapter = _apiAdapterFactory(apiCompanyFile))
            {
                var queryResult =
                    apiAdapter.FetchQuery<KeyValuePair<Guid,int>>(GetInvoiceInfoQuery(filterPredicate)).ToList();

                // An empty result ends the call with ResourceWithInvoiceNumberNotFound; when
                // several rows match, only the first is used.
                if (!queryResult.Any())
                    throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceWithInvoiceNumberNotFound);

                invoicePair = queryResult.First();
            }

            // Runs after the adapter is disposed; the pair's int Value goes to the service with
            // EmailType.Invoice, and its Guid Key becomes the returned UID.
            var apiEmail = apiCompanyFile
                .CreateService<ICustomEmailContentService>()
                .GetCustomEmailContent(VALNEVIK.Huxley.API.Enums.EmailType.Invoice, invoicePair.Value);

            // The preferences object is cast to IIntCompanyPreferences, so a preferences type that
            // does not implement it throws InvalidCastException.
            var includeNumberInEmail = ((IIntCompanyPreferences)apiCompanyFile
                .CreateService<VALNEVIK.Huxley.API.Services.Core.ICompanyPreferencesService>()
                .GetPreferences())
                .IncludeInvoiceNumberInEmail;
                
            return new List<EmailContent>
            {
                new EmailContent
                {
                    UID = invoicePair.Key,
                    IncludeNumberInSubject = includeNumberInEmail,
                    Subject = apiEmail.Subject,
                    Message = apiEmail.Body
                }
            };
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.BusinessEventFields.Uid == id;
        }
    }
}
