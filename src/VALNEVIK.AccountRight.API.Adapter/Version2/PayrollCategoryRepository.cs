/*
 * Wires up the read-only payroll category endpoint. The repository builds its query helper from
 * the same request log writer and hands both to ReadableRepositoryEx. The helper closes the shared
 * generic base over the plain payroll category contract and its DTO, so it adds no projection,
 * join, filter or extra mapping of its own.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Features;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using AccountEntityFields = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.PayrollCategoryFields;
using EntityFields = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.PayrollCategoryFields;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Flat shape that pairs a payroll category's record id with the UID of an exempt category,
    /// plus the category's type and description.
    /// </summary>
    public class PayrollCategoryLinkDto
    {
        public int PayrollCategoryId { get; set; }
        public Guid ExemptCategoryUid { get; set; }
        public PayrollCategoryType Type { get; set; }
        public string Description { get; set; }
    }

    public class PayrollCategoryRepository : ReadableRepositoryEx<Contracts.PayrollCategory>
    {
        public PayrollCategoryRepository(IApiRequestLogWriter requestLogWriter)
            : base(new PayrollCategoryRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }

    /// <summary>
    /// Calls the base's public constructor, so every fetch opens an ApiAdapter built directly from
    /// the company file.
    /// </summary>
    internal class PayrollCategoryRepositoryQueryHelperEx
        : PayrollCategoryRepositoryQueryHelperBaseEx<Contracts.PayrollCategory, PayrollCategoryDto>
    {
        public PayrollCategoryRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }
    }
}
