/*
 * Supplies the attachment command helper by fixing the base types to cash payment events,
 * attachment data, the cash payment service and the command context. It adds nothing of its own
 * and only forwards the log writer and context to its base.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Attachment
{
    public class AttachmentRepositoryCommandHelper : CommandHelperBase<ICashPaymentEvent, AttachmentsData, ICashPaymentService, ICommandContext>
    {
        public AttachmentRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext) { }
    }
}
