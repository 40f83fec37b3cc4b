// Stand-in for Huxley's superannuation fund service.
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface ISuperannuationFundService : IBusinessObjectService<ISuperannuationFund>
    {
        /// <summary>A new, unsaved fund (as GetNewItem).</summary>
        ISuperannuationFund GetNewSuperannuationFund();
    }
}
