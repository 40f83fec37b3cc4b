/*
 * Handles a partner registration request. For the e-invoice service category, it writes or removes
 * the request's API key in a company preference, depending on whether the action is subscribe or
 * unsubscribe. Any other category or action changes nothing, and an empty response is returned in
 * every case.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PartnerRegistrationCommandHelper : OperationHelper<PartnerRegistration, PartnerRegistrationResponse>
    {
        private readonly IApiRequestLogWriter _requestLogWriter;

        public PartnerRegistrationCommandHelper(IApiRequestLogWriter requestLogWriter)
        {
            _requestLogWriter = requestLogWriter;
        }
        
        public override PartnerRegistrationResponse ExecuteInternal(IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile, PartnerRegistration request)
        {
            if (request.ServiceCategory == PartnerServiceCategory.EInvoice)
            {
                var service = apiCompanyFile.CreateService<IPreferencesContainerService>();

                // Actions other than the two listed fall through without touching the preference.
                switch (request.Action)
                {
                    case RegistrationAction.Subscribe:
                        // The API key goes in the third argument with null in the second;
                        // unsubscribe swaps the two.
                        service.ChangeCompanyPreference("EInvoiceAPPInfo", null, request.APIKey);
                        break;
                    case RegistrationAction.UnSubscribe:
                        service.ChangeCompanyPreference("EInvoiceAPPInfo", request.APIKey, null);
                        break;
                }
            }

            return new PartnerRegistrationResponse();
        }
    }
}
