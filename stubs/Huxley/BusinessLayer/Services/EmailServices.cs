// Stand-in for Huxley's e-mail services: the limits on the e-mail a company file may send, the settings of its online
// form templates, and the content of e-mailed documents. Rows read:
//   EmailLimit           {MaximumRecipients (per sending; none: no limit), IsBlocked} (one row; none: no limit)
//   FormTemplateSetting  {RecordId, TemplateName}
//   CustomEmailContent   {RecordId, EmailType (EmailType number), BusinessEventId (the record the content is for; null:
//                         the kind's default), Subject, Body}
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.EmailLimit;
using VALNEVIK.Huxley.API.Entities.Notification;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Forms;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class EmailLimitService : IEmailLimitService
    {
        private readonly CompanyFile _companyFile;

        public EmailLimitService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public (bool IsCheckingPassed, IValidationResult ValidationResult) CanSendEmail(IDictionary<EmailResourceType, int> recipientsByResource,
            IList<string> subjects, IList<string> messages)
        {
            try
            {
                lock (_companyFile.Store.SyncRoot)
                {
                    var limit = _companyFile.Store.Rows("EmailLimit").FirstOrDefault();
                    if (limit == null)
                        return (true, null);
                    if (limit.GetBool("IsBlocked"))
                        return (false, new HuxleyValidationResult(ValidationCodes.SendingEmailLimited, "EmailLimit", "Sending e-mail is blocked for the company file."));
                    var recipients = recipientsByResource?.Values.Sum() ?? 0;
                    var maximum = limit.GetInt("MaximumRecipients");
                    if (maximum != null && recipients > maximum)
                        return (false, new HuxleyValidationResult(ValidationCodes.SendingEmailLimit, "EmailLimit",
                            $"{recipients} recipients is more than the {maximum} the company file may send to.", parameters: new object[] { maximum }));
                    return (true, null);
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return (false, new HuxleyValidationResult(ValidationCodes.EmailLimitExceptionOccured, "EmailLimit", "The e-mail limit could not be read: " + e.Message));
            }
        }
    }

    internal sealed class FormTemplateSettingsService : IFormTemplateSettingsService
    {
        private readonly CompanyFile _companyFile;

        public FormTemplateSettingsService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public IFormTemplateSettings GetTemplateSettingsByName(string templateName)
        {
            if (string.IsNullOrWhiteSpace(templateName))
                return null;
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("FormTemplateSetting")
                    .FirstOrDefault(r => string.Equals(r.GetString("TemplateName")?.Trim(), templateName.Trim(), StringComparison.OrdinalIgnoreCase));
                return row == null ? null : new FormTemplateSettings(row.GetInt("RecordId") ?? 0, row.GetString("TemplateName"));
            }
        }

        private sealed class FormTemplateSettings : IFormTemplateSettings
        {
            public FormTemplateSettings(int id, string templateName)
            {
                Id = id;
                TemplateName = templateName;
            }

            public int Id { get; }

            public string TemplateName { get; }
        }
    }

    internal sealed class CustomEmailContentService : ICustomEmailContentService
    {
        private readonly CompanyFile _companyFile;

        public CustomEmailContentService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        /// <summary>The record's own content, else the kind's default, else an empty subject and message.</summary>
        public ICustomEmailContent GetCustomEmailContent(EmailType emailType, int recordId)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var rows = _companyFile.Store.Rows("CustomEmailContent").Where(r => r.GetInt("EmailType") == (int)emailType).ToList();
                var row = rows.FirstOrDefault(r => r.GetInt("BusinessEventId") == recordId) ?? rows.FirstOrDefault(r => r.GetInt("BusinessEventId") == null);
                return new EmailContent(row?.GetString("Subject") ?? string.Empty, row?.GetString("Body") ?? string.Empty);
            }
        }

        private sealed class EmailContent : ICustomEmailContent
        {
            public EmailContent(string subject, string body)
            {
                Subject = subject;
                Body = body;
            }

            public string Subject { get; }

            public string Body { get; }
        }
    }
}
