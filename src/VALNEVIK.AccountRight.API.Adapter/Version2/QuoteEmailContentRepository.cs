/*
 * Serves the email content for a single sale quote. GetEntities passes the filter predicate to
 * GetQuoteQueryInfo and runs the resulting query through an adapter from the factory, getting
 * (Guid, int) pairs. It takes the first pair, asks the custom-email service for the SaleQuote
 * email using the int, and reads the company's include-number preference. It returns one
 * SaleQuoteEmailContent keyed by the Guid. QuoteEmailContentRepository passes this helper to
 * ReadableRepositoryEx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.OData;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;


namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteEmailContentRepositoryQueryHelperEx : QueryHelperEx<SaleQuoteEmailContent>
    {
        /// <summary>
        /// Called once per GetEntities call; the adapter it returns is disposed as soon as the
        /// quote lookup ends.
        /// </summary>
        private readonly Func<ApiCompanyFile, IApiAdapter> _apiAdapterFactory;

        /// <summary>
        /// Uses a factory that builds a new ApiAdapter for each company file; the internal overload
        /// accepts any other factory.
        /// </summary>
        public QuoteEmailContentRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : this(
                requestLogWriter,
                apiCompanyFile => new ApiAdapter(apiCompanyFile))
        {
        }

        internal QuoteEmailContentRepositoryQueryHelperEx(
            IApiRequestLogWriter requestLogWriter,
            Func<ApiCompanyFile, IApiAdapter> apiAdapterFactory)
            : base(requestLogWriter)
        {
            this._apiAdapterFactory = apiAdapterFactory;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return null;
        }

        protected override IEnumerable<SaleQuoteEmailContent> GetEntities(
            ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // Declared outside the using block so the pair is still available after the adapter is
            // disposed. Key becomes the returned UID and Value is passed to the email service.
            var sale = default(KeyValuePair<Guid, int>);
            using (IApiAdapter apiAdapter = _apiAdapterFactory(apiCompanyFile))
            {
                var info = GetQuoteQueryInfo(filterPredicate);

                var sales = apiAdapter.FetchQuery<KeyValuePair<Guid, int>>(info);

                // No matching quote raises QuoteNotFound instead of returning an empty list.
                if (!sales.Any())
                {
                    throw new ResourceNotFoundException(ResourceNotFoundErrorCode.QuoteNotFound);
                }

                // Only the first row is used, and any further matches are ignored.
                sale = sales.First();
            }

            var emailService = apiCompanyFile.CreateService<VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent.ICustomEmailContentService>();

            // The quote's int value selects which quote's SaleQuote email content is loaded.
            var defaultEmail = emailService.GetCustomEmailContent(EmailType.SaleQuote, sale.Value);

            var companyPreference = apiCompanyFile.CreateService<VALNEVIK.Huxley.API.Services.Core.ICompanyPreferencesService>().GetPreferences();
            // The cast goes through object so it compiles against the preference type; an
            // InvalidCastException is thrown if the instance does not implement
            // IIntCompanyPreferences.
            var includeNumberInSubject = ((IIntCompanyPreferences)(object)companyPreference).IncludeInvoiceQuoteNumberInEmail;

            var list = new List<SaleQuoteEmailContent>();

            // The result always holds exactly one item, built from the single quote found.
            list.Add(new SaleQuoteEmailContent
            {
                UID = sale.Key,
                IncludeNumberInSubject = includeNumberInSubject,
                Subject = defaultEmail.Subject,
                Message = defaultEmail.Body
            });


            return list;
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // A lookup by id filters quotes on Uid, and that Guid comes back as the content's UID.
            return SaleQuoteFields.Uid == id;
        }
    }

    public class QuoteEmailContentRepository : ReadableRepositoryEx<SaleQuoteEmailContent>
    {
        public QuoteEmailContentRepository(IApiRequestLogWriter requestLogWriter) : base(
            new QuoteEmailContentRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
