/*
 * Picks the settlement-method service for a customer payment. It returns null when the request
 * carries no merchant fees or surcharges. Otherwise it returns an Australian or a New Zealand
 * net-settlement service, chosen by the company file's compliance region and built from the same
 * company file and request.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Configuration;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerPaymentFlowServiceProvider
    {
        private readonly ApiCompanyFile _apiCompanyFile;
        private readonly CustomerPaymentRecordWithDiscountsAndFees _paymentRequest;

        public CustomerPaymentFlowServiceProvider(ApiCompanyFile apiCompanyFile, CustomerPaymentRecordWithDiscountsAndFees request)
        {
            _apiCompanyFile = apiCompanyFile;
            _paymentRequest = request;
        }

        public ISettlementMethodService GetSettlementService()
        {
            var isAustralianCompany = _apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AUSTRALIAN;

            // Null merchant fees count as zero, so lines with fees of null and surcharges of 0 and
            // 0 sum to 0 and 0, and no service is returned.
            if (_paymentRequest.Lines.Sum(line => line.MerchantFeesAmount.GetValueOrDefault()) == 0
                && _paymentRequest.Lines.Sum(line => line.SurchargeAmount) == 0)
            {
                return null;
            }

            return isAustralianCompany
                ? (ISettlementMethodService)new AuNetSettlementMethodService(_apiCompanyFile, _paymentRequest)
                : new NzNetSettlementMethodService(_apiCompanyFile, _paymentRequest);
        }
    }
}
