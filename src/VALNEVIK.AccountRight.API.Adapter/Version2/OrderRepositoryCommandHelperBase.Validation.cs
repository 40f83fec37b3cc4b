using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract partial class OrderRepositoryCommandHelperBase<TEntity, TEntityLine>
    {
        /// <summary>
        /// A line is given; one with a RowID is a line of the order; its tax code is the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLine(ISaleOrder order, TEntityLine line, int index)
        {
            // A null line is reported once, here. ValidateHeaderAndSubLines and the layout checks
            // return nothing for it, so it is never reported twice.
            if (line == null)
                return new[] { new ValidationResult(ValidationErrorCodes.ValueRequired, $"Lines[{index}]") };
            // All three checks are concatenated, so every problem on the line is reported
            // together. The path index is the line's position, so the third line reports as
            // "Lines[2].RowID".
            return HuxleyMappingValidator.ValidateRowIdExistInHuxley(line, order.Lines, $"Lines[{index}].RowID")
                .Concat(TaxCodeValidator.ValidateNonNullTaxCodeExists(line.TaxCode, TaxCodeLookup.TaxCodes, $"Lines[{index}].TaxCode.UID"))
                .Concat(ValidateLineLinks(line, index));
        }

        /// <summary>
        /// What a line of the layout names beyond its tax code is the company file's (nothing more to check here).
        /// </summary>
        protected virtual IEnumerable<ValidationResult> ValidateLineLinks(TEntityLine line, int index) => Enumerable.Empty<ValidationResult>();

        /// <summary>
        /// A line is of a known kind, and a header or subtotal line has no amount.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateHeaderAndSubLines(TEntityLine line, int index)
        {
            if (line == null)
                return Enumerable.Empty<ValidationResult>();
            // None means the type was left unset. A header or subtotal line that carries a Total
            // is rejected.
            return SaleLineValidation.ValidateLineType(line.Type != OrderLineType.None, index)
                .Concat(SaleLineValidation.ValidateNoAmount(line.Type == OrderLineType.Header || line.Type == OrderLineType.SubTotal, line.Total, index));
        }

        /// <summary>
        /// An item line of an order names its item (the job, location and shipping method are looked up before).
        /// </summary>
        protected IEnumerable<ValidationResult> Validate(ISaleOrder order, int index, ILookup job, ILocationLookup location, IItemLookup item,
            int? shippingMethodId, OrderLineType type, Digit2Boolean isService, decimal shipQuantity)
        {
            // The item is required only on item lines whose item is not a service.
            return SaleLineValidation.ValidateRequired(type == OrderLineType.Item && isService == Digit2Boolean.False, item, $"Lines[{index}].Item.UID");
        }

        /// <summary>
        /// A line of a foreign currency order gives its unit price in the order's currency.
        /// </summary>
        protected IEnumerable<ValidationResult> ValidateUnitPriceForeign(int index, decimal? unitPriceForeign)
        {
            // Yields at most one result, and nothing when the foreign unit price is given.
            if (unitPriceForeign == null)
                yield return new ValidationResult(Error.CreateError(ValidationErrorCodes.RequiredForeignCurrencyForField, null,
                    ValidationErrorCodes.RequiredForeignCurrencyForField.ToMessage($"Lines[{index}].UnitPriceForeign"),
                    $"Lines[{index}].UnitPriceForeign is required for a foreign currency order"));
        }
    }
}
