/*
 * Reads payroll categories for a company file. It builds one LLBLGen query (payroll category
 * left-joined to account, plus hook joins, OData joins and filters), fetches the DTOs, drops
 * final-pay wage categories the company is not set up for, and projects what remains to contract
 * objects. Subclasses shape the query and the result through CombinedExpression,
 * CombinedExpressionRelatedJoins, PayrollCategoryFilter and MapEntity. Final-pay pruning runs only
 * when the fetched list holds a wage category, and it reads the STP phase 2 company property and a
 * feature toggle through services created from the company file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Features;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using AccountEntityFields = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.PayrollCategoryFields;
using EntityFields = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.PayrollCategoryFields;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PayrollCategoryRepositoryQueryHelperBaseEx<T, TDto> : QueryHelperEx<T>
        where T : Contracts.PayrollCategory, new()
        where TDto : PayrollCategoryDto, new()

    {
        /// <summary>
        /// Builds the adapter for a company file; GetEntities invokes it once per fetch and
        /// disposes what it returns.
        /// </summary>
        private readonly Func<ApiCompanyFile, IApiAdapter> _apiAdapterFactory;
        /// <summary>
        /// Takes any adapter factory, so a caller can supply its own IApiAdapter in place of
        /// ApiAdapter.
        /// </summary>
        internal PayrollCategoryRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter, Func<ApiCompanyFile, IApiAdapter> apiAdapterFactory)
            : base(requestLogWriter)
        {
            _apiAdapterFactory = apiAdapterFactory;
        }

        public PayrollCategoryRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
            _apiAdapterFactory = apiCompanyFile => new ApiAdapter(apiCompanyFile);
        }

        /// <summary>
        /// Maps the OData paths of the contract's UID and Name to the Uid and Description columns,
        /// so OData expressions on those properties resolve to these fields.
        /// </summary>
        static PayrollCategoryRepositoryQueryHelperBaseEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName((T i) => i.UID)]
                = new PropertyMapEntry(AccountEntityFields.Uid);
            PropertyMapCache[GetFullODataPropertyPathName((T i) => i.Name)]
                = new PropertyMapEntry(EntityFields.Description);
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return AccountEntityFields.Uid == id;
        }

        /// <summary>
        /// Hook that runs after the base fields are set on each contract object, letting subclasses
        /// copy extra DTO values; it does nothing by default.
        /// </summary>
        protected virtual void MapEntity(T entity, TDto x)

        {
        }

        protected override IEnumerable<T> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<TDto> payrollDtos;
            using (var apiAdapter = _apiAdapterFactory.Invoke(apiCompanyFile))
            {
                // ToList materialises the rows while the adapter is still open, because the using
                // block disposes it straight after.
                payrollDtos = apiAdapter.FetchQuery(PayrollDtoQuery(filterPredicate)).ToList();
            }

            // Only wage categories can count as final pay, so a list without any has nothing to
            // prune, and this check also skips the company property and toggle lookups.
            if (HasWagePayrollDto(payrollDtos))
            {
                payrollDtos = GetEnabledPayrollDtos(payrollDtos, apiCompanyFile);
            }

            // Select is lazy, so MapEntity runs during enumeration, and each enumeration creates
            // new contract instances.
            return MapPayrollDtosToCategories(payrollDtos);
        }

        private IEnumerable<T> MapPayrollDtosToCategories(List<TDto> payrollDtos)
        {
            return payrollDtos.Select(payrollDto =>
            {
                // RowVersion is derived from the ChangeCtr bytes. StpCategory stays null when the
                // DTO has none.
                var entity = new T
                {
                    UID = payrollDto.UID,
                    RowVersion = payrollDto.ChangeCtr.ToLong(),
                    Name = payrollDto.Description,
                    Type = payrollDto.Type.GetPayrollCategoryType(),
                    StpCategory = payrollDto.StpCategory?.ConvertToApiStpCategory()
                };

                MapEntity(entity, payrollDto);
                return entity;
            });
        }

        /// <summary>
        /// The default projection is the plain payroll category expression.
        /// </summary>
        protected virtual Expression<Func<TDto>> CombinedExpression() => PayrollCategoriesExpression();

        /// <summary>
        /// By default this adds no joins and returns the operand it was given.
        /// </summary>
        protected virtual IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand) => currentJoinOperand;

        private DynamicQuery<TDto> PayrollDtoQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();

            // The left join keeps categories that have no linked account. Subclass joins are
            // applied before OData joins, and the subclass filter (null by default) is applied
            // before the caller's predicate is ANDed on.
            var query = factory
                .Create()
                .From(
                    factory.PayrollCategory
                        .LeftJoin(factory.Account)
                        .On(AccountFields.RecordId == PayrollCategoryFields.AccountId)
                        .Call(x => CombinedExpressionRelatedJoins(factory, x))
                        .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(CombinedExpression())
                .Where(PayrollCategoryFilter());

            query.AndWhere(filterPredicate);

            return AppendODataRelatedWhereFilter(query);
        }

        protected virtual IPredicate PayrollCategoryFilter() => null;

        private bool HasWagePayrollDto(List<TDto> payrollCategories)
        {
            return payrollCategories.Any(p => p.Type == PayrollCategoryType.Wage);
        }

        /// <summary>
        /// The result holds the non-final categories first, then the enabled final ones, so order
        /// is not preserved. For example, [final A, B, final C] with only A enabled gives [B, A].
        /// </summary>
        private List<TDto> GetEnabledPayrollDtos(List<TDto> payrollDtos, ApiCompanyFile apiCompanyFile)
        {
            var finalPayrollDtos = payrollDtos
                                   .Where(payrollDto => IsFinalPayrollDto(payrollDto))
                                   .ToList();
            var nonFinalPayrollDtos = payrollDtos
                                   .Where(payrollDto => !IsFinalPayrollDto(payrollDto))
                                   .ToList();
            var enabledFinalPayrollDtos = GetEnabledFinalPayrollDtos(finalPayrollDtos, apiCompanyFile);

            return nonFinalPayrollDtos.Concat(enabledFinalPayrollDtos).ToList();
        }

        /// <summary>
        /// A category is final when it is a wage category and its description is one of the known
        /// final-pay category names.
        /// </summary>
        private static bool IsFinalPayrollDto(TDto payrollDto)
        {
            return payrollDto.Type == PayrollCategoryType.Wage &&
                   PayrollCategoryExtensions.AllFinalPayCategories.Contains(payrollDto.Description);
        }

        /// <summary>
        /// Reads the IsEnabled setting of the named feature. A missing or null value, or one that
        /// does not parse as a boolean, yields false.
        /// </summary>
        private bool IsToggleEnabled(ApiCompanyFile companyFile, string toggleName)
        {
            var service = companyFile.CreateService<IFeatureToggleContainerService>();
            var features = service.GetFeatureSettings(new FeatureToggleContainer { Feature = toggleName });
            features.TryGetValue(nameof(FeatureToggle.IsEnabled), out object isEnabled);


            var isToggleEnabled = false;
            if (isEnabled != null)
                bool.TryParse(isEnabled.ToString(), out isToggleEnabled);

            return isToggleEnabled;
        }

        /// <summary>
        /// Yields false when the property is absent or is not a boolean property.
        /// </summary>
        private bool IsStpPhase2(ApiCompanyFile apiCompanyFile)
        {
            return (apiCompanyFile.CreateService<ICompanyPropertyService>().GetProperty(KnownCompanyProperty.STPPhase2)
                       as ICompanyPropertyBool)?.Value ?? false;
        }

        private List<TDto> GetEnabledFinalPayrollDtos(
            List<TDto> finalPayrollDtos, ApiCompanyFile companyFile)
        {
            var enabledPayrollDtos = new List<TDto>();

            // Offline files, and files without STP phase 2, get no final-pay categories at all.
            if (!companyFile.CompanyFile.IsOnlineFile || !IsStpPhase2(companyFile))
                return enabledPayrollDtos;

            enabledPayrollDtos.AddRange(finalPayrollDtos
                .Where(payrollDto =>
                    PayrollCategoryExtensions.VoluntaryAnnualLeaveFinalPayCategories
                        .Contains(payrollDto.Description)));

            // Unused long service leave final-pay categories are added only when this toggle is
            // on. A final category that appears in neither list is dropped.
            if (IsToggleEnabled(companyFile, "arl-payroll-final-pay-lsl-enabled"))
                enabledPayrollDtos.AddRange(finalPayrollDtos
                    .Where(payrollDto => PayrollCategoryExtensions.VoluntaryUnusedLSLFinalPayCategories
                        .Contains(payrollDto.Description)));

            return enabledPayrollDtos;
        }
    }
}
