/*
 * Serves API v2 miscellaneous quotes by handing the work to QuoteRepositoryBase, with a query
 * helper and a command helper built for QuoteMiscellaneous. The public constructor creates both
 * helpers around the same request log writer and gives the command helper a new CommandContext.
 * Requests for a document always throw.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Version 2 quotes for miscellaneous records.
    /// </summary>
    public class QuoteMiscellaneousRepository : QuoteRepositoryBase<QuoteMiscellaneous>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="QuoteMiscellaneousRepository"/>.
        /// </summary>
        /// <param name="requestLogWriter">The writer that logs the API request.</param>
        public QuoteMiscellaneousRepository(IApiRequestLogWriter requestLogWriter)
            : this(new QuoteMiscellaneousRepositoryQueryHelperEx(requestLogWriter), new QuoteMiscellaneousRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Forwards both helpers to the base, with FormInvoiceType.Undefined as the form type.
        /// </summary>
        private QuoteMiscellaneousRepository(IQueryHelperEx<QuoteMiscellaneous> queryHelper, IRepositoryCommandHelper4<ISaleQuote, QuoteMiscellaneous, ISaleQuoteService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter, FormInvoiceType.Undefined)
        {
        }

        /// <inheritdoc />
        public override byte[] GetDocument(IApiCompanyFile context, Guid id, Uri uri)
        {
            // Every call fails with ResourceNotSupportedException, whatever the id or uri, so no
            // document bytes are ever produced for this quote type.
            throw new ResourceNotSupportedException();
        }
    }
}
