/*
 * Adapts the shared command-helper base to purchase-event aggregates carrying bill attachment
 * data, adding only the rule for reading an aggregate's identifier.
 */
using Autofac;

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.BillAttachment
{
    public class BillAttachmentRepositoryCommandHelper : CommandHelperBase4<IPurchaseEvent, BillAttachmentsData, IIntPurchaseEventService, ICommandContext>
    {
        /// <summary>
        /// Passes the request log writer and command context straight to the base and keeps no
        /// state of its own.
        /// </summary>
        public BillAttachmentRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// The base gets the purchase event's own UID unchanged, so whatever identifier the
        /// aggregate holds is the one the base works with.
        /// </summary>
        protected override Guid? GetUidFromAggregate(IPurchaseEvent huxleyAggregate)
        {
            return huxleyAggregate.UID;
        }
    }
}
