/*
 * Defines a flat record shape for debit refunds, and a repository that pairs a query helper with a
 * command helper that share one request log writer.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using System;
using CardLinkDto = VALNEVIK.AccountRight.API.Adapter.Common.DTOs.CardLinkDto;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class DebitRefundDto 
    {
        public int RecordID { get; set; }

        public Guid UID { get; set; }

        public byte[] ChangeCtr { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The setter is internal, so this link can only be assigned from inside this assembly.
        /// </summary>
        public CardLinkDto SupplierLink { get; internal set; }

        public DateTime Date { get; set; }

        public decimal Amount { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public string Memo { get; set; }

        public string PaymentMethod { get; set; }

        public int AccountID { get; set; }

        public Guid? BillUID { get; set; }

        public string BillNumber { get; set; }
    }

    public class DebitRefundRepository : RepositoryEx4<DebitRefund, IReceiveRefundEventService, IReceiveRefundEvent>
    {
        /// <summary>
        /// The command helper gets its own new CommandContext, and the same log writer goes to both
        /// helpers and to the base.
        /// </summary>
        public DebitRefundRepository(IApiRequestLogWriter requestLogWriter)
            : base(new DebitRefundRepositoryQueryHelperEx(requestLogWriter), new DebitRefundRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }
    }
}
