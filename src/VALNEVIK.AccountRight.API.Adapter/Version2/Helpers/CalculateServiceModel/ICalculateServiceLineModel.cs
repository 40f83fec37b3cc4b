using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel
{
    /// <summary>
    /// Describes mutable Service line model to track calculations across Service lines
    /// </summary>
    /// <typeparam name="T">Type of parent model this Service line is a part of</typeparam>
    /// <typeparam name="TServiceLine">Type of Service line originally parsed from request object</typeparam>
    /// <typeparam name="TApiServiceLine">Type of API Service line originally parsed from request object</typeparam>
    public interface ICalculateServiceLineModel<T, TServiceLine, TApiServiceLine>
    {
        /// <summary>
        /// Count of service
        /// </summary>
        decimal? UnitCount { get; set; }

        /// <summary>
        /// Percent discount on  a line
        /// </summary>
        decimal? PercentDiscount { get; set; }

        /// <summary>
        /// Total amount of model
        /// </summary>
        IMutableAmount TotalAmount { get; }

        /// <summary>
        /// Amount of model inclusive of tax, nullable because it does not get applied to all apicalls
        /// </summary>
        decimal? UnitAmountInclusive { get; set; }

        /// <summary>
        /// Unit amount of model, nullable because it does not get applied to all apicalls
        /// </summary>
        decimal? UnitAmount { get; set; }

        /// <summary>
        /// Expose ablility to expose the parent
        /// </summary>
        /// <remarks>
        /// Generally used to expose the Bill/Invoice this currently works on
        /// This may be mutable data at time of call because generally this will be one of many
        /// Service lines to work on
        /// </remarks>
        T Parent { get; }

        /// <summary>
        /// Service line that was part of request
        /// </summary>
        TServiceLine ServiceLine { get; }

        /// <summary>
        /// API Service line that was part of request
        /// </summary>
        TApiServiceLine ApiLine { get; }

        /// <summary>
        /// index of Service line in its collection
        /// </summary>
        int LineIndex { get; }

        /// <summary>
        /// Unit count in API
        /// </summary>
        decimal? ApiQuantity { get; set; }

        /// <summary>
        /// Api Discount percentage
        /// </summary>
        decimal? ApiDiscountPercent { get; set; }

        /// <summary>
        /// Unit price in API
        /// </summary>
        decimal? ApiUnitPrice { get; set; }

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
