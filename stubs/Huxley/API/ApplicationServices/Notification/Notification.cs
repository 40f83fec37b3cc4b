// Stand-in for Huxley's notification (e-mail) API: the details of a document to e-mail and its message, what kind of
// document it is and how it is delivered, and the limits on e-mail a company file can send.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Notification;

namespace VALNEVIK.Huxley.API.ApplicationServices.Notification
{
    /// <summary>A document (such as an invoice) to send: the message, and the document the recipients get.</summary>
    public interface INotificationDetails
    {
        IEmailMessage EmailMessage { get; set; }

        ContentDelivery ContentDelivery { get; set; }

        /// <summary>The document's number (an invoice number).</summary>
        string DocumentNumber { get; set; }

        /// <summary>The layout of the sale the document prints (its number; any layout enumeration converts to it).</summary>
        FormLayout LayoutType { get; set; }

        EmailResourceType ResourceType { get; set; }

        /// <summary>The form template the document is printed with.</summary>
        string FormTemplateName { get; set; }

        /// <summary>The UID of the document's business object.</summary>
        Guid Uid { get; set; }

        string CompanyName { get; set; }
    }

    public interface IEmailMessage
    {
        IEmailMessageTo[] To { get; set; }

        string Subject { get; set; }

        string MessageBody { get; set; }

        string FromName { get; set; }

        string FromEmail { get; set; }
    }

    public interface IEmailMessageTo
    {
        string ToEmail { get; set; }

        string ToName { get; set; }
    }

    public class NotificationDetails : INotificationDetails
    {
        public IEmailMessage EmailMessage { get; set; }

        public ContentDelivery ContentDelivery { get; set; }

        public string DocumentNumber { get; set; }

        public FormLayout LayoutType { get; set; }

        public EmailResourceType ResourceType { get; set; }

        public string FormTemplateName { get; set; }

        public Guid Uid { get; set; }

        public string CompanyName { get; set; }
    }

    public class EmailMessage : IEmailMessage
    {
        public IEmailMessageTo[] To { get; set; } = new IEmailMessageTo[0];

        public string Subject { get; set; }

        public string MessageBody { get; set; }

        public string FromName { get; set; }

        public string FromEmail { get; set; }
    }

    public class EmailMessageTo : IEmailMessageTo
    {
        public string ToEmail { get; set; }

        public string ToName { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Entities.Notification
{
    public enum ContentDelivery
    {
        Email = 1
    }

    /// <summary>The kind of document e-mailed.</summary>
    public enum EmailResourceType
    {
        Invoice = 1
    }
}

namespace VALNEVIK.Huxley.API.EmailLimit
{
    using VALNEVIK.Huxley.API.Entities.Notification;

    /// <summary>Whether the company file may send e-mail (see EmailServices.cs).</summary>
    public interface IEmailLimitService
    {
        /// <summary>True when the e-mails (recipients by kind of document, their subjects and messages) may be sent; else
        /// false and why (ValidationCodes SendingEmailLimit, SendingEmailLimited or EmailLimitExceptionOccured).</summary>
        (bool IsCheckingPassed, IValidationResult ValidationResult) CanSendEmail(IDictionary<EmailResourceType, int> recipientsByResource,
            IList<string> subjects, IList<string> messages);
    }
}
