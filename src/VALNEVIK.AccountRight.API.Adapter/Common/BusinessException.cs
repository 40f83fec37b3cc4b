/*
 * Turns business faults into HTTP error responses that can be thrown from the API. ApiException
 * builds its response from a FaultException<BusinessFaultDetails>: the fault's error code sets the
 * status, the fault reason sets the reason phrase, and BuildMessageContent formats the body.
 * BusinessException passes straight through to it. ApiConcurrencyWriteException builds a fixed 500
 * response instead. Both error responses carry the same two headers: an error flag and the numeric
 * internal error code.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.Huxley.API.Fault;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class BusinessException : ApiException
    {
        public BusinessException(FaultException<BusinessFaultDetails> ex, string message) : base(ex, message) {}
    }

    public class ApiException : HuxleyApiException
    {
        public ApiException(FaultException<BusinessFaultDetails> ex, string message)
        {
            // The status code and the body's code text both come from the error code's message
            // attributes, through the extensions in BusinessExceptionExtensions.
            Response = new HttpResponseMessage
            {
                Content = new StringContent(BuildMessageContent(ex.Detail)),
                ReasonPhrase = ex.Reason.ToString(),
                StatusCode = ex.Detail.ErrorCode.StatusCode()
            };
            Response.Headers.Add(ErrorResponse.ErrorHeader, "1");
            // The enum is cast to int so the header carries the numeric code, not the member name.
            Response.Headers.Add(ErrorResponse.InternalErrorCodeHeader, ((int)ex.Detail.ErrorCode).ToString());
        }

        private static string BuildMessageContent(BusinessFaultDetails bfd)
        {
            var errorCodeMessage = bfd.ErrorCode.MessageCode();
            var message = bfd.ToString();
            var description = bfd.Description;
            // A null collection is written as NA, so the body shows [NA] rather than failing on
            // ToList.
            var errorItemsCollection = bfd.ErrorItems == null
                ? "NA"
                : string.Join(Environment.NewLine, bfd.ErrorItems.ToList());

            var errorMessageCollection = bfd.ErrorMessages == null
                    ? "NA"
                    : string.Join(Environment.NewLine, bfd.ErrorMessages.ToList());

            var formattedErrorItemsCollection = $"[{errorItemsCollection}]";
            var formattedErrorMessageCollection = $"[{errorMessageCollection}]";
            // With ErrorItems of "a" and "b", the body holds ERRORITEMS = [a, newline, b]. The
            // doubled braces print literal braces around the CODE…MESSAGES block.
            var details =
                $"<details>{Environment.NewLine}\t{errorCodeMessage}{Environment.NewLine}\tMessage: {{CODE = {(int) bfd.ErrorCode}, MESSAGE = {message}, DESCRIPTION = {description}, ERRORITEMS = {formattedErrorItemsCollection}, MESSAGES = {formattedErrorMessageCollection}}} {Environment.NewLine}</details>";
            return details;
        }
    }

    public class ApiReadableStream : HttpResponseException
    {
        public ApiReadableStream(HttpResponseMessage response) : base(response) {}
    }

    public class ApiClientException : Exception
    {
        /// <summary>
        /// Reuses the inner exception's message as its own and keeps the inner exception for its
        /// stack trace.
        /// </summary>
        public ApiClientException(Exception ex) : base(ex.Message, ex) {}
    }

    public class ApiRequestLogEntryException : Exception
    {
        public ApiRequestLogEntryException() { }
        public ApiRequestLogEntryException(Exception ex) : base(ex.Message, ex) { }
    }

    public class ApiConcurrencyWriteException : HuxleyApiException
    {
        public ApiConcurrencyWriteException()
        {
            Response = new HttpResponseMessage
            {
                Content = new StringContent("Failed to create object due to concurrency issue, please retry."),
                ReasonPhrase = "Fault",
                StatusCode = HttpStatusCode.InternalServerError
            };
            Response.Headers.Add(ErrorResponse.ErrorHeader, "1");
            // Uses RepositoryWriteError as the internal code, because no business fault is
            // available to supply one.
            Response.Headers.Add(ErrorResponse.InternalErrorCodeHeader, ((int)ErrorCategory.RepositoryWriteError).ToString());
        }
    }
}
