/*
 * Repository for item price matrices built on items and the item service, combining a query helper
 * and a command helper.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemPriceMatrixRepository : RepositoryEx4<ItemPriceMatrix, IItemService, IItem>
    {
        #region Constructors

        /// <summary>
        /// The public constructor creates both helpers with the same request log writer and a fresh
        /// CommandContext.
        /// </summary>
        public ItemPriceMatrixRepository(IApiRequestLogWriter requestLogWriter)
            : this(new ItemPriceMatrixRepositoryQueryHelperEx(requestLogWriter),
                new ItemPriceMatrixRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Lets code in this assembly supply its own helpers instead.
        /// </summary>
        internal ItemPriceMatrixRepository(IQueryHelperEx<ItemPriceMatrix> queryHelper, IRepositoryCommandHelper4<IItem, ItemPriceMatrix, IItemService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }

        #endregion
    }
}
