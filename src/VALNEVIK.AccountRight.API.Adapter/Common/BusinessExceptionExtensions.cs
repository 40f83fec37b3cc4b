/*
 * Reads the message code and HTTP status from an ErrorCategory's message attributes, for
 * ApiException's body and status.
 */
using System.Net;
using VALNEVIK.Huxley.API.Fault;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public static class BusinessExceptionExtensions
    {
        public static string MessageCode(this ErrorCategory source) => source.MessageAttributes().MessageCode;

        public static HttpStatusCode StatusCode(this ErrorCategory source) => source.MessageAttributes().HttpStatusCode;
    }
}
