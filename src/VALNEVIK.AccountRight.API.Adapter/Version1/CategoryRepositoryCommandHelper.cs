/*
 * Handles the write side for categories by copying API Category values onto an existing ICategory
 * aggregate. It also reports the aggregate's identifier back to CommandHelperBase.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    internal class CategoryRepositoryCommandHelper : CommandHelperBase<ICategory, Category, ICategoryService>
    {
        public CategoryRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Mutates the aggregate it is given and returns that same instance. RowVersion is turned
        /// back into ChangeCtr bytes, the reverse of the query helper's ToLong. IsActive is copied
        /// as is, while the query side derives it by negating IsInactive.
        /// </summary>
        public override ICategory MapApiEntityToHuxleyAggregate(ApiCompanyFile companyFile, Category apiEntity, ICategory huxleyAggregate, params object[] args)
        {
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Description = apiEntity.Description;
            huxleyAggregate.IsActive = apiEntity.IsActive;
            huxleyAggregate.Identifier = apiEntity.Id;
            huxleyAggregate.Name = apiEntity.Name;
            return huxleyAggregate;
        }

        protected override string GetIdFromAggregate(ICategory huxleyAggregate)
        {
            // The Identifier set from the API Id during mapping is what this returns as the entity
            // id.
            return huxleyAggregate.Identifier;
        }
    }
}
