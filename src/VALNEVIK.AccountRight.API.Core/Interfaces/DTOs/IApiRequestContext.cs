namespace VALNEVIK.AccountRight.API.Core.Interfaces.DTOs
{
    /// <summary>
    /// The API request being served, handed to repositories and log writers.
    /// </summary>
    public interface IApiRequestContext
    {
        /// <summary>
        /// The keys of the scopes that the request's subscription grants; null or empty when it names none.
        /// </summary>
        string[] ScopesList { get; }

        /// <summary>
        /// The id that the request's log entries and the services it calls share.
        /// </summary>
        System.Guid CorrelationId { get; }

        /// <summary>
        /// The request's URI as the caller sent it, with its query string (report parameters such as asOfDate), such as
        /// .../{company file}/Purchase/Bill/Service/{UID}/Attachment.
        /// </summary>
        System.Uri OriginalRequestUri { get; }

        /// <summary>
        /// The id of the my.VALNEVIK user making the request; null when the request names none.
        /// </summary>
        System.Guid? MyDotUserId { get; }
    }
}
