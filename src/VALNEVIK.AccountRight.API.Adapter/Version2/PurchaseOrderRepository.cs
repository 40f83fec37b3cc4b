/*
 * Declares the purchase order repository, which adds no members and only wires a query helper into
 * the ReadableRepositoryEx base.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using VALNEVIK.Huxley.API.Entities;
using SD.LLBLGen.Pro.QuerySpec;
using System.Linq.Expressions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System.Net.Http;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Services;
using VALNEVIK.AccountRight.API.Core.Domain;
using HttpStatusCode = System.Net.HttpStatusCode;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderRepository : ReadableRepositoryEx<PurchaseOrder>
    {
        /// <summary>
        /// One request log writer goes both to the new PurchaseOrderRepositoryQueryHelperEx and to
        /// the base, so helper and repository log to the same place; each repository instance
        /// builds its own helper.
        /// </summary>
        public PurchaseOrderRepository(IApiRequestLogWriter requestLogWriter) : base(new PurchaseOrderRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
