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
        /// The URI the request was made to, with its query string (a report's parameters are read from it).
        /// </summary>
        System.Uri OriginalRequestUri { get; }

        /// <summary>
        /// The id of the my.VALNEVIK user making the request; null when the request names none.
        /// </summary>
        System.Guid? MyDotUserId { get; }
    }
}
