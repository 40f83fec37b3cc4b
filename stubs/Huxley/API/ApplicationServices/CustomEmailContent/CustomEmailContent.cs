// Stand-in for Huxley's custom e-mail content: the subject and message an e-mailed document (such as an invoice) gets.
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent
{
    public interface ICustomEmailContent
    {
        string Subject { get; }

        string Body { get; }
    }

    /// <summary>Reads the e-mail content of documents (see EmailServices.cs).</summary>
    public interface ICustomEmailContentService
    {
        /// <summary>The content of an e-mail of the kind about the record (a sale's record id for an invoice).</summary>
        ICustomEmailContent GetCustomEmailContent(EmailType emailType, int recordId);
    }
}
