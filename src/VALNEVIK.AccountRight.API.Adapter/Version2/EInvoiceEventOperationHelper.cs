/*
 * Records an e-invoice status event against an existing sale. The request is validated, the sale
 * is loaded through the sale-event service, a new event stamped with the current UTC time is
 * attached, and the sale is saved. All of this runs inside DoHuxleyCall, and validation failures
 * surface as a ValidationException carrying the collected results.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.EInvoiceEvent;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EInvoiceEventOperationHelper : OperationHelper<EInvoiceEventEntity, EInvoiceEventResponse>
    {
        private readonly ICommandContext _commandContext;

        public EInvoiceEventOperationHelper(ICommandContext commandContext)
        {
            _commandContext = commandContext;
        }

        public override EInvoiceEventResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, EInvoiceEventEntity apiEntity)
        {
            var response = DoHuxleyCall(
                () =>
                {
                    var validationResults = new List<ValidationResult>();
                    
                    //Service access
                    var service = apiCompanyFile.CreateService<ISaleEventService>();

                    //Validate inputs
                    ValidateRequestPayload(validationResults, apiEntity);
                    // Guid.Parse cannot meet a malformed InvoiceUid here because
                    // ValidateRequestPayload throws first for one; this call adds any results
                    // about the referenced business event itself.
                    var businessEvent = BusinessEventHelper.Validate(companyFile, Guid.Parse(apiEntity.InvoiceUid), validationResults);
                    // Only results from BusinessEventHelper.Validate can reach this check, since
                    // payload errors were already thrown.
                    if (validationResults.Count > 0)
                    {
                        throw new ValidationException(validationResults);
                    }

                    //Persist
                    try
                    {
                        var invoiceEvent = service.GetItemById(businessEvent);
                        var eInvoiceEvent = CreateEInvoiceEvent(apiEntity);
                        ((ISupportEInvoiceEvents)invoiceEvent).AddEInvoiceEvent(eInvoiceEvent);

                        service.UpdateItem(invoiceEvent);
                        return new EInvoiceEventResponse
                               {
                                   Message = "E-invoice status has been recorded."
                               };
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                });

            return response;
        }
        
        /// <summary>
        /// Collects every payload problem before throwing, so the caller sees all failing fields at
        /// once. A null or blank StatusCode produces both the required and the invalid result,
        /// because it also fails the list lookup.
        /// </summary>
        private void ValidateRequestPayload(List<ValidationResult> validationResults, EInvoiceEventEntity apiEntity)
        {
            if (string.IsNullOrWhiteSpace(apiEntity.APPDevKey)) validationResults.Add(new ValidationResult(ValidationErrorCodes.GeneralCreateValidationError, string.Empty));
            if (string.IsNullOrWhiteSpace(apiEntity.InvoiceUid) || !Guid.TryParse(apiEntity.InvoiceUid, out _)) validationResults.Add(new ValidationResult(ValidationErrorCodes.EInvoiceRFIDIsInvalid, string.Empty));
            if (string.IsNullOrWhiteSpace(apiEntity.StatusCode)) validationResults.Add(new ValidationResult(ValidationErrorCodes.EInvoiceRequestStatusIsRequired, string.Empty));
            if (IsInvalidStatusCode(apiEntity.StatusCode)) validationResults.Add(new ValidationResult(ValidationErrorCodes.EInvoiceRequestStatusIsInvalid, string.Empty));
            
            if (validationResults.Count > 0)
            {
                throw new ValidationException(validationResults);
            }
        }

        /// <summary>
        /// Returns true unless the status exactly matches one of the listed codes. The comparison
        /// is ordinal and case-sensitive, so a lower-case or padded code is rejected.
        /// </summary>
        private bool IsInvalidStatusCode(string requestStatus)
        {
            string[] invoiceStatuses =
            {
                "AB",
                "AP",
                "RE",
                "IP",
                "UQ",
                "CA",
                "PD",
                "PD with PPD"
            };

            if (!Array.Exists(invoiceStatuses, i => i.Equals(requestStatus))) return true;

            return false;
        }

        private IEInvoiceEvent CreateEInvoiceEvent(EInvoiceEventEntity apiEntity)
        {
            // Copies the request's key, status and response fields. The occurrence time comes from
            // the server clock, not from the request.
            return new Huxley.API.Entities.EInvoiceEvent
                   {
                       DateOccurred = DateTime.UtcNow,
                       APPDevKey = apiEntity.APPDevKey,
                       StatusCode = apiEntity.StatusCode,
                       ResponseCode = apiEntity.ResponseCode,
                       ResponseReason = apiEntity.ResponseReason
                   };
        }
    }
}
