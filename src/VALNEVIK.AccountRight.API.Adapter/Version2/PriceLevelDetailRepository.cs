using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// This class is a repository for pricing levels.
    /// 
    /// This repository will be used for the 'pricelevels' URI.
    /// Its Adapter counterpart will thus be the PriceLevelsControl class.
    /// 
    /// Sample valid URIs:
    /// 
    /// GET http://{host}:{port}/accountright/pricelevels
    /// GET http://{host}:{port}/accountright/pricelevels/PriceLevelA
    /// 
    /// </summary>
    public class PriceLevelDetailRepository : ReadableRepositoryEx<PriceLevelDetail>
    {
        /// <summary>
        /// The query helper and the base repository share the same request log writer.
        /// </summary>
        public PriceLevelDetailRepository(IApiRequestLogWriter requestLogWriter)
            : base(new PriceLevelDetailRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
