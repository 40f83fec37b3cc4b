/*
 * Gives the readable repository base a dedicated query helper for EmailContent records, and hands
 * the same request log writer to both the helper and the base.
 */
using System.Security.Cryptography;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceEmailContentRepository: ReadableRepositoryEx<EmailContent>
    {
        public InvoiceEmailContentRepository(IApiRequestLogWriter requestLogWriter) : base(new InvoiceEmailContentRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
