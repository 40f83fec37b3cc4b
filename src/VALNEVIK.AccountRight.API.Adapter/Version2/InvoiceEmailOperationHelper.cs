/*
 * Checks a request to email one invoice and then hands it to a notification service.
 * ExecuteInternal first runs ValidateRequestEntity, which collects every failure and throws them
 * together in one ValidationException. The checks cover: the file is online, the email send limit
 * allows it, the form template exists, there are one to five recipients, and each address is well
 * formed. Only after that does EmailInvoice load the invoice and reject it if it is missing or
 * Miscellaneous. It then builds one notification carrying the message and invoice details and adds
 * it as a business operation keyed by the cloud file guid. The notification service is either
 * injected or created from the company file's configuration on first use. The result is a new
 * SaleEmailResponse with nothing set.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.BusinessLayer.API.Services;
using VALNEVIK.ARLive.BusinessOperations;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Notification;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.EmailLimit;
using VALNEVIK.Huxley.API.Entities.Notification;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.ARLive.BusinessLayer.Implementation.Services.Notification;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Forms;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;

#pragma warning disable 612

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceEmailOperationHelper : OperationHelper<SaleEmail, SaleEmailResponse>
    {
        protected ICommandContext CommandContext { get; private set; }
        protected IApiRequestLogWriter RequestLogWriter { get; set; }
        protected IInvoiceRepository InvoiceRepository { get; private set; }
        protected IFormTemplateRepository FormTemplateRepository { get; private set; }
        /// <summary>
        /// Only the second constructor sets this. Otherwise it stays null until
        /// GetInvoiceEmailService builds it and stores it here.
        /// </summary>
        protected INotificationService NotificationService { get; private set; }

        /// <summary>
        /// Builds its own invoice and form template repositories from the log writer. It leaves
        /// NotificationService null, so the service is created lazily from configuration.
        /// </summary>
        public InvoiceEmailOperationHelper(ICommandContext commandContext, IApiRequestLogWriter requestLogWriter)
        {
            RequestLogWriter = requestLogWriter;
            CommandContext = commandContext;
            InvoiceRepository = new InvoiceRepository(RequestLogWriter);
            FormTemplateRepository = new FormTemplateRepository(RequestLogWriter);
        }

        /// <summary>
        /// Takes every collaborator from outside. If notificationService is null, the lazy creation
        /// in GetInvoiceEmailService still applies.
        /// </summary>
        public InvoiceEmailOperationHelper(ICommandContext commandContext, IApiRequestLogWriter requestLogWriter, IInvoiceRepository invoiceRepository, IFormTemplateRepository formTemplateRepository, INotificationService notificationService)
        {
            RequestLogWriter = requestLogWriter;
            CommandContext = commandContext;
            InvoiceRepository = invoiceRepository;
            FormTemplateRepository = formTemplateRepository;
            NotificationService = notificationService;
        }


        /// <summary>
        /// Validation runs first, so a bad request throws before any invoice is read or any
        /// operation is handed on.
        /// </summary>
        public override SaleEmailResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, SaleEmail request)
        {
            ValidateRequestEntity(apiCompanyFile, request);

            return EmailInvoice(apiCompanyFile, request);
        }

        private Invoice GetInvoice(ApiCompanyFile apiCompanyFile, Guid uid)
        {
            // May return null; ValidateInvoice turns that into ResourceNotFoundException.
            return this.InvoiceRepository.Get(apiCompanyFile, uid.ToString(), null);
        }

        private INotificationService GetInvoiceEmailService(IHuxleyConfigurationSettings config)
        {
            // The first call creates the service from the queue name and credentials in config and
            // caches it. Later calls return the cached instance and ignore config.
            return NotificationService ?? (NotificationService = new NotificationService(config.OnlineEmailQueueName,config.OnlineEmailQueueCredentails));
        }
        private SaleEmailResponse EmailInvoice(ApiCompanyFile apiCompanyFile, SaleEmail request)
        {
            var companyFile = apiCompanyFile.CompanyFile;
            var fileGuid = companyFile.CloudDataFileGuid;

            // Without a cloud guid there is nothing to key the business operation on, so the
            // request fails before the invoice is loaded.
            if (!fileGuid.HasValue)
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.SaleEmailInvoiceNotSent, "Cloud CompanyFileID Error") });
            }

            var configurationSettings = companyFile.Application.ConfigurationSettings;

            var invoiceEmailService = GetInvoiceEmailService(configurationSettings);

            var invoice = GetInvoice(apiCompanyFile, request.EntityUid);
            // Throws when the invoice is null or of Miscellaneous type, so the fields read below
            // come from an invoice that exists.
            ValidateInvoice(invoice);

            // The list always holds exactly one notification for this invoice.
            List<INotificationDetails> notificationDetailsList = new List<INotificationDetails>();

            var emailMessage = ARLiveDynamicType<IEmailMessage>.NewInstance();
            // Trims each recipient address before it goes into the message; names are copied as
            // given.
            emailMessage.To = request.To.Map(c =>
            {
                var to = ARLiveDynamicType<IEmailMessageTo>.NewInstance();
                to.ToEmail = c.Email.Trim();
                to.ToName = c.Name;
                return to;
            }).ToArray();

            emailMessage.Subject = request.Subject;
            emailMessage.MessageBody = request.Message;
            emailMessage.FromName = request.From.Name;
            emailMessage.FromEmail = request.From.Email;

            var notificationDetails = ARLiveDynamicType<INotificationDetails>.NewInstance();
            notificationDetails.EmailMessage = emailMessage;
            notificationDetails.ContentDelivery = ContentDelivery.Email;
            notificationDetails.DocumentNumber = invoice.Number;
            notificationDetails.LayoutType = invoice.InvoiceType.Value;
            notificationDetails.ResourceType = EmailResourceType.Invoice;
            notificationDetails.FormTemplateName = request.FormTemplate;
            notificationDetails.Uid = request.EntityUid;
            notificationDetails.CompanyName = companyFile.Company.CompanyName;
            notificationDetailsList.Add(notificationDetails);

            // Ties the single notification to the company file's cloud guid.
            var businessOperation = new NotificationRequestBusinessOperation(fileGuid.Value, notificationDetailsList);
            

            // The email is handed off here, and the method returns without waiting for delivery.
            invoiceEmailService.AddBusinessOperation(businessOperation);

            return new SaleEmailResponse();
        }
        private void ValidateInvoice(Invoice invoice)
        {
            if (invoice == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }

            // Miscellaneous invoices cannot be emailed and are reported as PropertyIsNotEnabled
            // against "Invoice.Type".
            if (invoice.InvoiceType.GetValueOrDefault() == InvoiceLayoutType.Miscellaneous)
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.PropertyIsNotEnabled, "Invoice.Type") });
            }
        }

        /// <summary>
        /// Checks in a fixed order. An empty name returns false. A name found in the template
        /// settings returns true. If the company excludes ARL forms, it returns false. Otherwise it
        /// scans every form template. For example, a name found in settings returns true without
        /// the repository being read.
        /// </summary>
        private bool FormTemplateExists(ApiCompanyFile apiCompanyFile, string formTemplateName)
        {
            if (String.IsNullOrEmpty(formTemplateName))
            {
                return false;
            }

            if (FormTemplateSettingsExists(apiCompanyFile, formTemplateName))
            {
                return true;
            }

            if (GetExcludeARLForms(apiCompanyFile))
            {
                return false;
            }

            // Equals here is case-sensitive, so "invoice" does not match a template named
            // "Invoice".
            return this.FormTemplateRepository.GetRange(apiCompanyFile, null).FirstOrDefault(x => x.Name.Equals(formTemplateName)) != null;

        }

        /// <summary>
        /// Every check appends to one list instead of throwing, so the caller sees all problems at
        /// once. For example, an offline file with seven recipients reports both errors.
        /// </summary>
        protected virtual void ValidateRequestEntity(ApiCompanyFile apiCompanyFile, SaleEmail request)
        {
            var validationResults = new List<ValidationResult>();

            if (!apiCompanyFile.CompanyFile.IsOnlineFile)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailOnlyAvailableToOnlineAccount, "Please put your Company File online to use this feature."));
            }

            // The limit service receives the recipient count for the Invoice resource type, plus
            // the subject and message. It returns whether sending may proceed and, if not, a
            // result with a code.
            var (isCheckingPassed, validationResult) = apiCompanyFile
                .CreateService<IEmailLimitService>()
                .CanSendEmail(
                    new Dictionary<EmailResourceType, int>
                    {
                        { EmailResourceType.Invoice, CalculateNumberOfRecipients(request) }
                    },
                    new List<string>
                    {
                        request.Subject
                    },
                    new List<string>
                    {
                        request.Message
                    });

            if (!isCheckingPassed)
            {
                // Only these three codes are translated into sale-email errors; a failed check
                // with any other code adds nothing.
                switch (validationResult.Code)
                {
                    case ValidationCodes.SendingEmailLimit:
                        validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailSendingEmailLimit, "Send email limit reached."));
                        break;
                    case ValidationCodes.SendingEmailLimited:
                        validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailSendingEmailLimited, "Sending email is blocked."));
                        break;
                    case ValidationCodes.EmailLimitExceptionOccured:
                        validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailEmailLimitExceptionOccured, "Validate email limit exception."));
                        break;
                }
            }
            if (!FormTemplateExists(apiCompanyFile, request.FormTemplate))
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailFormTemplateNotExist, request.FormTemplate));
            }

            // The bound is inclusive: five recipients pass and six fail. An empty list fails the
            // separate minimum check below.
            int MaximumRecipients = 5;
            if (request.To.Count > MaximumRecipients)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailRecipientsOutOfBoundary, "Maximum recipients: " + MaximumRecipients));
            }
            if (request.To.Count < 1)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailRecipientsOutOfBoundary, "Minimum recipients: 1"));
            }
            // Adds one result per bad address, all named "To.Email", so two bad addresses produce
            // two identical entries.
            foreach (var emailContact in request.To)
            {
                if (!EmailUtility.IsValidEmailAddress(emailContact.Email))
                {
                    validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailEmailInvalid, "To.Email"));
                }
            }

            if (!EmailUtility.IsValidEmailAddress(request.From.Email))
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.SaleEmailEmailInvalid, "From.Email"));
            }

            // Throws only when at least one check failed; otherwise execution continues to
            // EmailInvoice.
            if (validationResults.ToArray().Any())
            {
                throw new ValidationException(validationResults);
            }
        }

        /// <summary>
        /// Counts only recipients with a non-blank email, and a null To list gives 0. For example,
        /// three recipients where one address is whitespace count as 2. The 1-to-5 bound above uses
        /// To.Count instead, which includes blanks.
        /// </summary>
        private static int CalculateNumberOfRecipients(SaleEmail saleEmail)
        {
            return saleEmail.To?.Where(y => !string.IsNullOrWhiteSpace(y.Email)).Count()
                   ?? 0;
        }

        /// <summary>
        /// Reports true when the company file's template settings service returns settings for this
        /// exact name.
        /// </summary>
        private bool FormTemplateSettingsExists(ApiCompanyFile apiCompanyFile, string formTemplateName)
        {
            var formTemplateSettingsService = apiCompanyFile.CreateService<IFormTemplateSettingsService>();
            var formTemplate = formTemplateSettingsService.GetTemplateSettingsByName(formTemplateName);
            return formTemplate != null;
        }

        /// <summary>
        /// When this company setting is true, FormTemplateExists skips the form template repository
        /// lookup.
        /// </summary>
        private bool GetExcludeARLForms(ApiCompanyFile apiCompanyFile)
        {
            var companySettingsService = apiCompanyFile.CreateService<ICompanySettingsService>();
            var companySettings = companySettingsService.GetSettings();

            return companySettings.ExcludeARLForms;
        }
    }
}
