/*
 * Repository for categories that supplies its own query and command helpers to the generic
 * AccountRightRepository. The generic arguments tie the ICategory aggregate, its service, the
 * LLBLGen entity and the API Category type together.
 */
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class CategoryRepository : AccountRightRepository<ICategory, IRepositoryCommandHelper<ICategory, Category, ICategoryService>, ICategoryService, CategoryEntity, Category>
    {
        /// <summary>
        /// Builds the default category helpers, passing the same log writer to both helpers and to
        /// the base.
        /// </summary>
        public CategoryRepository(IApiRequestLogWriter requestLogWriter)
            : this(new CategoryRepositoryQueryHelper(requestLogWriter), new CategoryRepositoryCommandHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Accepts any query and command helper implementations in place of the defaults.
        /// </summary>
        internal CategoryRepository(IRepositoryQueryHelper<CategoryEntity, Category> queryHelper, IRepositoryCommandHelper<ICategory, Category, ICategoryService> commandHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}
