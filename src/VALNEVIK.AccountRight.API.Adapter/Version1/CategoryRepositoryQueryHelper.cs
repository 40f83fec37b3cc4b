/*
 * Defines how categories are read: which columns the query selects, how a single category is
 * matched by id, and how each fetched entity becomes an API Category. GetApiEntities is not
 * overridden here, so running the query and applying the predicate are left to QueryHelperBase.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using System;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal class CategoryRepositoryQueryHelper : QueryHelperBase<CategoryEntity, Category>
    {
        public CategoryRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        public override Func<CategoryEntity, ApiCompanyFile, Category> MapHuxleyLLBLEntityToApiEntity
        {
            get {
                // RowVersion comes from the ChangeCtr bytes as a long, and IsActive is the inverse
                // of IsInactive. The API Id is the category number.
                return (_huxleyEntity, _companyFile) => new Category() {
                    RowVersion = _huxleyEntity.ChangeCtr.ToLong(),
                    Id = _huxleyEntity.CategoryNumber,
                    Name = _huxleyEntity.CategoryName,
                    Description = _huxleyEntity.CategoryDescription,
                    IsActive = !_huxleyEntity.IsInactive
                };
            }
        }

        public override IPredicate GetSelectedItemPredicate(string id)
        {
            // The category number is the whole API id, so unlike accounts no key splitting is
            // needed, just one equality on CategoryNumber.
            return CategoryFields.CategoryNumber == id;
        }

        public override EntityQuery<CategoryEntity> GetApiEntityQuery()
        {

            // Only these columns are loaded. The mapper reads ChangeCtr, CategoryNumber,
            // CategoryName, CategoryDescription and IsInactive, so each of them must stay in this
            // list.
            var query = new QueryFactory().Category.Include(CategoryFields.ChangeCtr,
                CategoryFields.CategoryNumber,
                CategoryFields.CategoryName,
                CategoryFields.CategoryDescription,
                CategoryFields.IsInactive,
                CategoryFields.RecordId);
            return query;
        }

    }
}
