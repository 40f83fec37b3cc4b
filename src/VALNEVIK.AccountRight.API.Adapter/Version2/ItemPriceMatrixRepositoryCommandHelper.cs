/*
 * Applies an incoming item price matrix to a stored item aggregate. MapApiEntityToHuxleyAggregate
 * rejects a missing item or one without sold-item data. It then validates the request and compares
 * its row version with the stored lines. Only after both checks does it replace every price matrix
 * line and reset the base selling price. LevelMapping turns level keys into price level ids, the
 * reverse of the letter lookup used when the matrix is read, and storage validation codes are
 * translated into API error codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Services.API.Entities;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using ValidationException = VALNEVIK.AccountRight.API.Core.Base.ValidationException;
using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemPriceMatrixRepositoryCommandHelper : CommandHelperBase4<IItem, ItemPriceMatrix, IItemService, ICommandContext>
    {
        /// <summary>
        /// Only these keys pass validation, so MapApiEntityToHuxleyAggregate can index this
        /// dictionary without a missing-key error.
        /// </summary>
        internal static Dictionary<string, int> LevelMapping = new Dictionary<string, int>
        {
            {"LevelA", 1},
            {"LevelB", 2},
            {"LevelC", 3},
            {"LevelD", 4},
            {"LevelE", 5},
            {"LevelF", 6}
        };

        public ItemPriceMatrixRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        private void ValidateApiEntity(ItemPriceMatrix apiEntity)
        {
            // A QuantityOver 0 row holding LevelA must exist, because the base selling price is
            // taken from it.
            if (!apiEntity.SellingPrices.Any(sp => sp.QuantityOver == 0 && sp.Levels.Any(l => l.Key == "LevelA")))
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.SellingPriceRequired,
                        JSonPath.PathFor<ItemPriceMatrix, IEnumerable<SellingPrice>>(a => a.SellingPrices),
                        Severity.Error)
                });
            }

            // Repeated quantities are caught by count: quantities 0, 5, 5 give 2 distinct values
            // against 3 rows.
            if (apiEntity.SellingPrices.Select(sp => sp.QuantityOver).Distinct().Count() !=
                apiEntity.SellingPrices.Count())
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.DuplicateSellingPriceQuantityFound,
                        JSonPath.PathFor<ItemPriceMatrix, IEnumerable<SellingPrice>>(a => a.SellingPrices),
                        Severity.Error)
                });
            }

            // Unlike the earlier checks, this one collects every unsupported level across all
            // rows, each with a path built from the row position and the level key.
            var results = (from sp in apiEntity.SellingPrices.Select((sp, i) => new {sp, i})
                from l in sp.sp.Levels
                where !LevelMapping.Keys.Contains(l.Key)
                select new ValidationResult(ValidationErrorCodes.LevelNotSupported,
                    JSonPath.PathFor<ItemPriceMatrix, object>(a => a.SellingPrices.ElementAt(sp.i).Levels[l.Key]),
                    Severity.Error)).ToList();

            if (results.Any()) throw new ValidationException(results);
        }

        public override IItem MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, ItemPriceMatrix apiEntity,
            IItem huxleyAggregate, params object[] args)
        {
            if (huxleyAggregate == null || huxleyAggregate.SoldItem == null)
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ItemNotFound);

            ValidateApiEntity(apiEntity);
            // Must run before Clear, because the version is built from the change counters of the
            // lines about to be removed. A mismatch means the stored matrix changed after the
            // client read it.
            CheckRowVersion(apiEntity, huxleyAggregate);

            // The matrix is rebuilt, not merged, with one line per level per row. Rows {0: LevelA
            // 10, LevelB 9} and {5: LevelA 8} give three lines: (0, level 1, 10), (0, level 2, 9)
            // and (5, level 1, 8).
            huxleyAggregate.SoldItem.PriceMatrix.Clear();

            foreach (var sp in apiEntity.SellingPrices)
            {
                foreach (var l in sp.Levels)
                {
                    huxleyAggregate.SoldItem.PriceMatrix.Add(new SoldItemPriceMatrixLine
                    {
                        PriceForQuantity = l.Value,
                        Quantity = sp.QuantityOver,
                        PriceLevelId = LevelMapping[l.Key],
                        SoldItemId = huxleyAggregate.SoldItem.Id
                    });
                }
            }

            // Validation leaves exactly one QuantityOver 0 row, and that row holds LevelA, so
            // Single and the indexer both succeed. In the example above the base price becomes 10.
            huxleyAggregate.SoldItem.BaseSellingPrice = apiEntity.SellingPrices.Single(s => s.QuantityOver == 0).Levels[
                "LevelA"];

            return huxleyAggregate;
        }

        private static void CheckRowVersion(ItemPriceMatrix apiEntity, IItem huxleyAggregate)
        {
            // Each line's counter is turned into an array, and the set is combined into one value
            // of the same form the query helper reports as RowVersion.
            var rowVersion =
                huxleyAggregate.SoldItem.PriceMatrix.Select(p => p.ChangeCtr.ToArray()).CreateAggregateRowVersion();

            if (apiEntity.RowVersion != rowVersion)
            {
                throw new DataChangedConflictException();
            }
        }

        protected override Guid? GetUidFromAggregate(IItem huxleyAggregate)
        {
            return ((ISAPIItem)huxleyAggregate).UID;
        }

        /// <summary>
        /// Four storage codes become item errors that point at the item UID; for example, 4030
        /// becomes ItemUsedInTransactions. Any other code goes to the base translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, ItemPriceMatrix entity)
        {
            if ((int)result.Code == 4023)
            {
                return new ValidationResult(ValidationErrorCodes.ItemInUse, JSonPath.PathFor<Item, Guid>(sm => sm.UID),
                    Severity.Error);
            }

            if ((int)result.Code == 4030)
            {
                return new ValidationResult(ValidationErrorCodes.ItemUsedInTransactions,
                    JSonPath.PathFor<Item, Guid>(sm => sm.UID), Severity.Error);
            }

            if ((int)result.Code == 4033)
            {
                return new ValidationResult(ValidationErrorCodes.NotAllowedToDeleteSystemItems,
                    JSonPath.PathFor<Item, Guid>(sm => sm.UID), Severity.Error);
            }

            if ((int)result.Code == 4035)
            {
                return new ValidationResult(ValidationErrorCodes.ItemLockedByPreviousTransactions,
                    JSonPath.PathFor<Item, Guid>(sm => sm.UID), Severity.Error);
            }

            return base.TranslateHuxleyValidation(result, entity);
        }
    }
}
