/*
 * Connects categories to the generic repository base. A query helper turns CategoryEntity rows
 * into API Category objects, and a command helper copies an incoming Category onto an ICategory
 * aggregate. The public constructor builds both helpers with a fresh CommandContext, while the
 * internal one accepts them from the caller. RowVersion and ChangeCtr are converted in both
 * directions so the row version round-trips.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CategoryRepository : AccountRightRepository4<ICategory, IRepositoryCommandHelper4<ICategory, Category, ICategoryService>,
        ICategoryService, CategoryEntity, Category>
    {
        public CategoryRepository(IApiRequestLogWriter requestLogWriter) 
            : this(new CategoryRepositoryQueryHelper(requestLogWriter), new CategoryRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        internal CategoryRepository(IRepositoryQueryHelper2<CategoryEntity, Category> queryHelper, 
            IRepositoryCommandHelper4<ICategory, Category, ICategoryService> commandHelper, 
            IApiRequestLogWriter requestLogWriter) 
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }

    internal class CategoryRepositoryCommandHelper : CommandHelperBase4<ICategory,Category,ICategoryService, ICommandContext>
    {
        public CategoryRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Overwrites every editable field of the aggregate, including ChangeCtr, which takes the
        /// client's RowVersion as bytes.
        /// </summary>
        public override ICategory MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Category apiEntity, ICategory huxleyAggregate,
            params object[] args)
        {
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Description = apiEntity.Description;
            huxleyAggregate.IsActive = apiEntity.IsActive;
            // DisplayID is trimmed before NullIfWhiteSpace is applied to it.
            huxleyAggregate.Identifier = apiEntity.DisplayID.Maybe(a => a.Trim().NullIfWhiteSpace());
            huxleyAggregate.Name = apiEntity.Name;
            ((ISAPICategory)huxleyAggregate).UID = apiEntity.UID;
            return huxleyAggregate;
        }

        protected override Guid? GetUidFromAggregate(ICategory huxleyAggregate)
        {
            return ((ISAPICategory)huxleyAggregate).UID;
        }
    }

    internal class CategoryRepositoryQueryHelper : QueryHelperBase2<CategoryEntity, Category>
    {
        public CategoryRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override Guid GetEntityIdentifier(CategoryEntity huxleyEntity)
        {
            // A missing Uid becomes Guid.Empty.
            return huxleyEntity.Uid.GetValueOrDefault();
        }

        public override Func<CategoryEntity, ApiCompanyFile, Category> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                // DisplayID comes from CategoryNumber, and IsActive is the negation of IsInactive.
                return (_huxleyEntity, _companyFile) =>
                    new Category()
                    {
                        RowVersion = _huxleyEntity.ChangeCtr.ToLong(),
                        DisplayID = _huxleyEntity.CategoryNumber,
                        Name = _huxleyEntity.CategoryName,
                        Description = _huxleyEntity.CategoryDescription,
                        IsActive = !_huxleyEntity.IsInactive,
                        UID = GetEntityIdentifier(_huxleyEntity)
                    };
            }
        }

        public override IPredicate GetSelectedItemPredicate(string id)
        {
            // new Guid throws FormatException for a string that is not a GUID and
            // ArgumentNullException for null.
            return CategoryFields.Uid == new Guid(id);
        }

        public override EntityQuery<CategoryEntity> GetApiEntityQuery()
        {
            var qf = new QueryFactory();
            // Include limits the fetched columns, so a field the mapper reads must also be listed
            // here to be loaded.
            return qf.Category.Include(CategoryFields.ChangeCtr,
                CategoryFields.CategoryNumber,
                CategoryFields.CategoryName,
                CategoryFields.CategoryDescription,
                CategoryFields.IsInactive,
                CategoryFields.RecordId,
                CategoryFields.Uid);
        }
    }
}
