/*
 * Exposes items through the generic repository base by pairing an item query helper with a command
 * helper.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using System.Web.Http.OData.Query;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemRepository : RepositoryEx4<Item, IItemService, IItem>
    {
        /// <summary>
        /// Builds the default helpers and gives the command helper a new CommandContext for each
        /// repository instance.
        /// </summary>
        public ItemRepository(IApiRequestLogWriter requestLogWriter)
            : this(new ItemRepositoryQueryHelperEx(requestLogWriter),
                new ItemRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Lets code in this assembly supply other helper implementations.
        /// </summary>
        internal ItemRepository(IQueryHelperEx<Item> queryHelper, IRepositoryCommandHelper4<IItem, Item, IItemService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}
