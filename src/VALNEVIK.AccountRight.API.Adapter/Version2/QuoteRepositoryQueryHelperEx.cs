/*
 * Specialises the generic quote query helper base for Quote contracts with QuoteDto headers and
 * QuoteLineDto lines, and forwards the log writer.
 */
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class QuoteRepositoryQueryHelperEx : QuoteRepositoryQueryHelperBaseEx<Quote, QuoteDto, QuoteLineDto>
    {
        public QuoteRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }
    }
}
