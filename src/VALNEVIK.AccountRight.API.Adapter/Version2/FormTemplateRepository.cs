/*
 * Lists form templates for a company file by merging two sources. One source expands each
 * FormTemplateSetting row into every Statement and Remit layout. The other takes custom forms plus
 * system form types found by reflection and maps them through category and subcategory tables.
 * GetEntities fetches both lists, then reads the company setting ExcludeARLForms to decide their
 * order and whether overlapping entries from the second list are dropped. Primary-key and
 * single-entity lookups throw, so only list retrieval works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using FormTemplateType = VALNEVIK.AccountRight.API.Version2.Contracts.FormTemplateType;
using HuxleyFormTemplateType = VALNEVIK.Huxley.RF.API.FormTemplates.FormTemplateType;
using IIntCompanySettings = VALNEVIK.Huxley.API.Entities.IIntCompanySettings;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Wires a FormTemplateRepositoryQueryHelper built on the same log writer into
    /// ReadableRepositoryEx.
    /// </summary>
    internal class FormTemplateRepository : ReadableRepositoryEx<FormTemplate>, IFormTemplateRepository
    {
        public FormTemplateRepository(IApiRequestLogWriter requestLogWriter)
            : base(new FormTemplateRepositoryQueryHelper(requestLogWriter), requestLogWriter)
        {
        }
    }

    public class FormTemplateRepositoryQueryHelper : QueryHelperEx<FormTemplate>
    {
        public FormTemplateRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Throws NotSupportedException for any key.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both lists are fetched before the setting is checked, and each fetch opens its own
        /// adapter.
        /// </summary>
        protected override IEnumerable<FormTemplate> GetEntities(ApiCompanyFile accountRightCompanyFile, IPredicate filterPredicate)
        {
            List<FormTemplate> slwFormTemplates = GetSlwFormTemplates(accountRightCompanyFile);
            List<FormTemplate> arlFormTemplates = GetArlFormTemplates(accountRightCompanyFile, filterPredicate);

            // With ExcludeARLForms true, Arl entries whose Type is Statement or Remit, or whose
            // Layout is BalancesAndBalanceVariance, are removed and the Slw list follows. So an
            // Arl Report/Transactions entry is kept, while an Arl Statement or
            // Report/BalancesAndBalanceVariance entry is dropped. With the setting false, all Slw
            // entries come first, then all Arl entries.
            return GetExcludeARLForms(accountRightCompanyFile)
                ? arlFormTemplates.Where(t => !SlwFormTemplateLayoutMap.Keys.Contains(t.Type) && t.Layout != FormTemplateTypeLayout.BalancesAndBalanceVariance)
                    .Concat(slwFormTemplates).AsQueryable()
                : slwFormTemplates.Concat(arlFormTemplates).AsQueryable();
        }

        /// <summary>
        /// Throws NotImplementedException for any id.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Category to API type; custom and system forms whose category is not a key here are
        /// dropped in GetArlFormTemplates.
        /// </summary>
        private static readonly Dictionary<FormCategories, FormTemplateType> FormTypeMap = new Dictionary<FormCategories, FormTemplateType>
        {
            { FormCategories.CustomerForm, FormTemplateType.Statement },
            { FormCategories.GeneralLedgerForm, FormTemplateType.Report },
            { FormCategories.SupplierForm, FormTemplateType.Remit }
        };

        /// <summary>
        /// Subcategory to layout; None maps to a null layout, so such templates are kept with
        /// Layout null rather than filtered out.
        /// </summary>
        private static readonly Dictionary<FormSubCategories, FormTemplateTypeLayout?> FormLayoutMap = new Dictionary<FormSubCategories, FormTemplateTypeLayout?>
        {
            { FormSubCategories.CustomerInvoiceForm, FormTemplateTypeLayout.TransactionDetails },
            { FormSubCategories.CustomerStatementForm, FormTemplateTypeLayout.TransactionHistory },
            { FormSubCategories.GeneralLedgerCustomReports, FormTemplateTypeLayout.BalancesAndBalanceVariance },
            { FormSubCategories.GeneralLedgerDrillDown, FormTemplateTypeLayout.Transactions },
            { FormSubCategories.SupplierMonthlyEbanking, FormTemplateTypeLayout.TransactionDetails },
            { FormSubCategories.SupplierMonthlyEbankingDetail, FormTemplateTypeLayout.BalancesAndBalanceVariance },
            { FormSubCategories.SupplierRemittanceAdvice, FormTemplateTypeLayout.TransactionHistory },
            { FormSubCategories.None, null }
        };

        /// <summary>
        /// Each Slw setting row yields one template per pair here, four in all; the keys also serve
        /// as the set of types removed from the Arl list when ExcludeARLForms is on.
        /// </summary>
        private static readonly Dictionary<FormTemplateType, List<FormTemplateTypeLayout>> SlwFormTemplateLayoutMap = new Dictionary<FormTemplateType, List<FormTemplateTypeLayout>>
        {
            { FormTemplateType.Statement, new List<FormTemplateTypeLayout> { FormTemplateTypeLayout.TransactionDetails, FormTemplateTypeLayout.TransactionHistory } },
            { FormTemplateType.Remit, new List<FormTemplateTypeLayout> { FormTemplateTypeLayout.TransactionDetails, FormTemplateTypeLayout.TransactionHistory } }
        };

        /// <summary>
        /// Rebuilt on every access by reflecting over HuxleyFormTemplateType; enum members without
        /// a FormTypeAttribute are skipped, and the rest become definitions built from their
        /// FormType.
        /// </summary>
        private static IEnumerable<FormTemplateDefinition> SystemFormTemplates
        {
            get
            {
                var formTemplates = new List<FormTemplateInfo>();
                foreach (var member in Enum.GetNames(typeof(HuxleyFormTemplateType)))
                {
                    var field = typeof(HuxleyFormTemplateType).GetField(member);

                    if (field != null && field.GetCustomAttributes(typeof(FormTypeAttribute), false).Length == 0)
                        continue;

                    var templateInfo = new FormTemplateInfo((HuxleyFormTemplateType)Enum.Parse(typeof(HuxleyFormTemplateType), member));
                    formTemplates.Add(templateInfo);
                }
                return formTemplates.Select(t => new FormTemplateDefinition(t.FormType));
            }
        }

        private bool GetExcludeARLForms(ApiCompanyFile apiCompanyFile)
        {
            // Casts the settings object to IIntCompanySettings to read ExcludeARLForms; the flag
            // is read fresh on each GetEntities call.
            return ((IIntCompanySettings)apiCompanyFile.CreateService<ICompanySettingsService>().GetSettings()).ExcludeARLForms;
        }

        private List<FormTemplate> GetSlwFormTemplates(ApiCompanyFile accountRightCompanyFile)
        {
            List<FormTemplate> slwFormTemplates;

            // ToList runs inside the using block, so the results are materialized before the
            // adapter is disposed.
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var query = new QueryFactory().FormTemplateSetting.Include(FormTemplateSettingFields.TemplateName);
                var formTemplateSettings = adapter.FetchQueryEntity(query);

                // A cross product of rows and map pairs: 3 setting rows give 3 × 2 types × 2
                // layouts = 12 templates, each named by its row's TemplateName with IsSystem
                // false.
                slwFormTemplates = formTemplateSettings.ToList().SelectMany(t => SlwFormTemplateLayoutMap,
                                         (t, c) => new { Setting = t, Map = c })
                                         .SelectMany(a => a.Map.Value,
                                         (a, l) => new FormTemplate { Type = a.Map.Key, Layout = l, Name = a.Setting.TemplateName, IsSystem = false }).ToList();
            }
            return slwFormTemplates;
        }

        private List<FormTemplate> GetArlFormTemplates(ApiCompanyFile accountRightCompanyFile, IPredicate filterPredicate)
        {
            List<FormTemplateDefinition> arlFormDefinitions;

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                // Only custom forms with a non-null FormCategory are fetched; a caller's filter
                // further narrows this query.
                var query = new QueryFactory().CustomForm.Where(CustomFormFields.FormCategory.IsNotNull())
                    .Include(CustomFormFields.FormName,
                        CustomFormFields.FormCategory,
                        CustomFormFields.FormSubCategory,
                        CustomFormFields.Description);

                if (filterPredicate != null)
                {
                    query = query.Where(filterPredicate);
                }

                var formTemplates = adapter.FetchQueryEntity(query);

                // Rows without a subcategory are skipped, and the subcategory value is cast to
                // HuxleyFormTemplateType to build the definition.
                arlFormDefinitions = formTemplates.Where(t => t.FormSubCategory.HasValue).Select(t => new FormTemplateDefinition((HuxleyFormTemplateType)t.FormSubCategory.Value, t.FormName, t.Description)).ToList();
            }

            // System templates are appended after the custom ones and are not narrowed by
            // filterPredicate; IsSystem comes from IsBaseTemplate.
            return arlFormDefinitions.Concat(SystemFormTemplates)
                .Where(t => FormTypeMap.ContainsKey(t.TemplateInfo.Category) && FormLayoutMap.ContainsKey(t.TemplateInfo.SubCategory))
                .Select(st => new FormTemplate { Name = st.FormTemplateName, Type = FormTypeMap[st.TemplateInfo.Category], Layout = FormLayoutMap[st.TemplateInfo.SubCategory], IsSystem = st.IsBaseTemplate })
                .ToList();
        }
    }
}
