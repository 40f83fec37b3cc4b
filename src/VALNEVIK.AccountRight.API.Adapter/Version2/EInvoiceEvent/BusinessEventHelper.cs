/*
 * Looks up a business event of type 6 by UID in the company file and returns its record id. When
 * none is found, it records a validation error instead.
 */
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

using SD.LLBLGen.Pro.QuerySpec;

using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.EInvoiceEvent
{
    public static class BusinessEventHelper
    {
        public static int Validate(IApiCompanyFile companyFile, Guid invoiceGuid, List<ValidationResult> validationResults)
        {
            using (var adapter = new ApiAdapter((ApiCompanyFile)companyFile))
            {
                var queryBusinessEvent = new Huxley.Domain.LLBLGen.FactoryClasses.QueryFactory().BusinessEvent
                    .Where(BusinessEventFields.Uid.Equal(invoiceGuid)
                    .And(BusinessEventFields.Type == 6)).Include(BusinessEventFields.Uid);
                // Only the first match is taken, and its record id is the value returned.
                var businessEvent = adapter.FetchQueryEntity(queryBusinessEvent).FirstOrDefault();

                if (businessEvent == null)
                {
                    validationResults.Add(new ValidationResult(ValidationErrorCodes.InvoiceDoesNotExist));
                    // Zero stands for not found, so callers must check validationResults or treat
                    // 0 as no invoice, not as a record id.
                    return 0;
                }

                return businessEvent.RecordId;

            }
        }
    }
}
