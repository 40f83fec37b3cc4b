using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel
{
    /// <summary>
    /// Describes mutable item line model to track calculations across item lines
    /// </summary>
    /// <typeparam name="T">Type of parent model this item line is a part of</typeparam>
    /// <typeparam name="TItemLine">Type of Item line originally parsed from request object</typeparam>
    /// <typeparam name="TApiItemLine">Type of API item line originally parsed from request object</typeparam>
    public interface ICalculateItemLineModel<T, TItemLine, TApiItemLine>
    {
        /// <summary>
        /// Count of units on a line
        /// </summary>
        decimal UnitCount { get; set; }

        /// <summary>
        /// Percent discount on a line
        /// </summary>
        decimal PercentDiscount { get; set; }

        /// <summary>
        /// Total amount of model
        /// </summary>
        IMutableAmount TotalAmount { get; }

        /// <summary>
        /// Amount of model inclusive of tax
        /// </summary>
        decimal? UnitAmountInclusive { get; set; }

        /// <summary>
        /// Unit amount of model
        /// </summary>
        IMutableAmount UnitAmount { get; }

        /// <summary>
        /// Expose ablility to expose the parent
        /// </summary>
        /// <remarks>
        /// Generally used to expose the Bill/Invoice this currently works on
        /// This may be mutable data at time of call because generally this will be one of many
        /// item lines to work on
        /// </remarks>
        T Parent { get; }

        /// <summary>
        /// Item line that was part of request
        /// </summary>
        TItemLine ItemLine { get; }

        /// <summary>
        /// API item line that was part of request
        /// </summary>
        TApiItemLine ApiLine { get; }

        /// <summary>
        /// index of item line in its collection
        /// </summary>
        int LineIndex { get; }

        /// <summary>
        /// Unit count in API
        /// </summary>
        decimal ApiQuantity { get; set; }

        /// <summary>
        /// Api Discount percentage
        /// </summary>
        decimal? ApiDiscountPercent { get; set; }

        /// <summary>
        /// Unit price in API
        /// </summary>
        decimal ApiUnitPrice { get; set; }

        /// <summary>
        /// Total in API
        /// </summary>
        decimal ApiTotal { get; set; }

        /// <summary>
        /// tax code as stored in api
        /// </summary>
        TaxCodeLink ApiTaxCode { get; }
    }
}
