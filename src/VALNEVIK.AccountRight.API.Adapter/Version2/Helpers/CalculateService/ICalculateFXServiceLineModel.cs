using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateService
{
    /// <summary>
    /// Describes mutable service line model to work on in CalculateItemService
    /// </summary>
    /// <typeparam name="T">Type of parent model this service line is a part of</typeparam>
    /// <typeparam name="TServiceLine">Type of service line originally parsed from request object</typeparam>
    /// <typeparam name="TApiServiceLine">Type of API service line originally parsed from request object</typeparam>
    public interface ICalculateFXServiceLineModel<T, TServiceLine, TApiServiceLine> : ICalculateServiceLineModel<T, TServiceLine, TApiServiceLine>
    {
        /// <summary>
        /// Foreign total amount of model
        /// </summary>
        decimal? TotalAmountForeign { get; set; }

        /// <summary>
        /// Foreign amount of model inclusive of tax
        /// </summary>
        decimal? UnitAmountInclusiveForeign { get; set; }

        /// <summary>
        /// Foreign unit amount of model
        /// </summary>
        decimal? UnitAmountForeign { get; set; }

        /// <summary>
        /// Foreign unit amount in API
        /// </summary>
        decimal? ApiUnitPriceForeign { get; set; }

        /// <summary>
        /// Foreign total amount in API call
        /// </summary>
        decimal? ApiTotalForeign { get; set; }

        /// <summary>
        /// Does this math get applied to foreign currency in an api bill
        /// </summary>
        bool IsForeignBillApi { get; }

        /// <summary>
        /// Currency rating of this AR object
        /// </summary>
        decimal? CurrencyExchangeRate { get; }
    }
}
