/*
 * Builds small LLBLGen QuerySpec projections for resolving links. Each one maps a record id to its
 * Uid and display fields, for tax codes, jobs, locations, items, accounts, activities, categories,
 * currencies and payroll categories. No From clause is given, so the source comes from the fields
 * projected; in each query they all belong to one entity. The overloads that take an int[] add a
 * RecordId IN (ids) filter, and the others return every row of the table. The id-taking account
 * query is built on the parameterless one, so the two always share one projection.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    internal static partial class AdapterLinkHelpers
    {
        /// <summary>
        /// Returns all tax codes. TaxCodeType is read as a raw int, not as an enum.
        /// </summary>
        private static DynamicQuery<TaxCodeLinkQueryDto> TaxCodeLinkQuery()
        {
            return new QueryFactory().Create()
                .Select(() => new TaxCodeLinkQueryDto
                {
                    RecordId = TaxCodeFields.RecordId.ToValue<int>(),
                    Uid = TaxCodeFields.Uid.ToValue<Guid>(),
                    Code = TaxCodeFields.Code.ToValue<string>(),
                    TaxCodeType = TaxCodeFields.TaxCodeType.ToValue<int>()
                });
        }

        /// <summary>
        /// Only jobs whose RecordId is in ids are returned. Ids with no matching job produce no
        /// row, so callers cannot expect one result per id.
        /// </summary>
        private static DynamicQuery<JobLinkQueryDto> JobLinkQuery(int[] ids)
        {
            return new QueryFactory().Create()
                .Select(() => new JobLinkQueryDto
                {
                    RecordId = JobFields.RecordId.ToValue<int>(),
                    Uid = JobFields.Uid.ToValue<Guid>(),
                    Number = JobFields.Identifier.ToValue<string>(),
                    Name = JobFields.Name.ToValue<string>()
                })
                .Where(JobFields.RecordId.In(ids));
        }

        private static DynamicQuery<LocationLinkQueryDto> LocationLinkQuery(int[] ids)
        {
            return new QueryFactory().Create()
                .Select(() => new LocationLinkQueryDto
                {
                    RecordId = LocationFields.RecordId.ToValue<int>(),
                    Uid = LocationFields.Uid.ToValue<Guid>(),
                    Identifier = LocationFields.Identifier.ToValue<string>(),
                    Name = LocationFields.Name.ToValue<string>()
                })
                .Where(LocationFields.RecordId.In(ids));
        }

        private static DynamicQuery<ItemLinkQueryDto> ItemLinkQuery(int[] ids)
        {
            return new QueryFactory().Create()
                .Select(() => new ItemLinkQueryDto
                {
                    RecordId = ItemFields.RecordId.ToValue<int>(),
                    Uid = ItemFields.Uid.ToValue<Guid>(),
                    Number = ItemFields.ItemNumber.ToValue<string>(),
                    Name = ItemFields.ItemName.ToValue<string>()
                })
                .Where(ItemFields.RecordId.In(ids));
        }

        /// <summary>
        /// Internal, unlike the other queries here. The id overload below adds its filter to this
        /// query, so a column added here appears in both. IsHeader is projected so callers can tell
        /// header accounts from the others.
        /// </summary>
        internal static DynamicQuery<AccountLinkQueryDto> AccountLinkQuery()
        {
            return new QueryFactory().Create()
                .Select(() => new AccountLinkQueryDto
                {
                    RecordId = AccountFields.RecordId.ToValue<int>(),
                    Uid = AccountFields.Uid.ToValue<Guid>(),
                    Name = AccountFields.AccountName.ToValue<string>(),
                    Identifier = AccountFields.Identifier.ToValue<string>(),
                    IsHeader = AccountFields.IsHeader.ToValue<bool>()
                });
        }

        /// <summary>
        /// Adds the RecordId IN (ids) filter to the shared account projection instead of repeating
        /// the select.
        /// </summary>
        private static DynamicQuery<AccountLinkQueryDto> AccountLinkQuery(int[] ids)
        {
            return AccountLinkQuery().Where(AccountFields.RecordId.In(ids));
        }

        private static DynamicQuery<ActivityLinkQueryDto> ActivityLinkQuery(int[] ids)
        {
            return new QueryFactory().Create()
                .Select(() => new ActivityLinkQueryDto
                {
                    RecordId = ActivityFields.RecordId.ToValue<int>(),
                    Uid = ActivityFields.Uid.ToValue<Guid>(),
                    Name = ActivityFields.Name.ToValue<string>()
                })
                .Where(ActivityFields.RecordId.In(ids));
        }

        /// <summary>
        /// Uid is read as Guid?, unlike the job, item and account links, so a category row without
        /// a Uid projects null instead of needing a value.
        /// </summary>
        private static DynamicQuery<CategoryLinkQueryDto> CategoryLinkQuery()
        {
            return new QueryFactory().Create()
                .Select(() => new CategoryLinkQueryDto
                {
                    RecordId = CategoryFields.RecordId.ToValue<int>(),
                    Uid = CategoryFields.Uid.ToValue<Guid?>(),
                    Name = CategoryFields.CategoryName.ToValue<string>(),
                    DisplayID = CategoryFields.CategoryNumber.ToValue<string>()
                });
        }

        /// <summary>
        /// Uid is nullable here too. Every currency is returned, with no id filter.
        /// </summary>
        private static DynamicQuery<CurrencyLinkQueryDto> CurrencyLinkQuery()
        {
            return new QueryFactory().Create()
                .Select(() => new CurrencyLinkQueryDto
                {
                    RecordId = CurrencyFields.RecordId.ToValue<int>(),
                    Uid = CurrencyFields.Uid.ToValue<Guid?>(),
                    Code = CurrencyFields.Code.ToValue<string>(),
                    Name = CurrencyFields.Name.ToValue<string>()
                });
        }

        /// <summary>
        /// Projects straight into PayrollCategoryLinkDto under its own member names: the RecordId
        /// becomes PayrollCategoryId and the Uid becomes ExemptCategoryUid. Type is read as the
        /// PayrollAU PayrollCategoryType enum through the alias at the top of the file.
        /// </summary>
        private static DynamicQuery<PayrollCategoryLinkDto> PayrollCategoryLinkQuery()
        {
            return new QueryFactory().Create()
                .Select(() => new PayrollCategoryLinkDto
                {
                    PayrollCategoryId = PayrollCategoryFields.RecordId.ToValue<int>(),
                    ExemptCategoryUid = PayrollCategoryFields.Uid.ToValue<Guid>(),
                    Type = PayrollCategoryFields.Type.ToValue<PayrollCategoryType>(),
                    Description = PayrollCategoryFields.Description.ToValue<string>()
                });
        }
    }
}
