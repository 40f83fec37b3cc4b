/*
 * Checks that a bill exists in the company file and that the request URI names the layout that
 * bill really has. Problems are added to the caller's validation list, not thrown. One business
 * event is fetched by UID and type, and its layout type is converted to a name. That name must
 * then match the sixth path segment of the original request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;

using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.RF.Core.Presentation.Utils;

using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.BillAttachment
{
    using VALNEVIK.AccountRight.API.Adapter.Common;

    public static class BusinessEventAttachmentHelper
    {
        public static void BusinessEventValidation(IApiCompanyFile companyFile, Guid billGuid, IApiRequestContext apiRequestContext, List<ValidationResult> validationResults)
        {
            bool valid = false;
            string layoutName = string.Empty;

            // The adapter is disposed before the URI check, and only the layout name leaves this
            // block.
            using (var adapter = new ApiAdapter((ApiCompanyFile)companyFile))
            {
                var queryBusinessEvent = new Huxley.Domain.LLBLGen.FactoryClasses.QueryFactory().BusinessEvent
                                                    .Where(BusinessEventFields.Uid.Equal(billGuid)
                                                    .And(BusinessEventFields.Type == 7)).Include(BusinessEventFields.Uid)
                                                    .WithPath(BusinessEventEntity.PrefetchPathBusinessEventLinesUsingParent)
                                                    .WithPath(BusinessEventEntity.PrefetchPathEventProperties)
                                                    .Include(BusinessEventFields.Type);
                // Only the first match is used, and no match means no event with this UID has the
                // required type.
                var businessEvent = adapter.FetchQueryEntity(queryBusinessEvent).FirstOrDefault();

                if (businessEvent == null)
                {
                    validationResults.Add(new ValidationResult(ValidationErrorCodes.InvoiceAttachmentNotFound));
                    // Returning here skips the layout check, so a missing bill yields just the
                    // not-found error.
                    return;
                }

                layoutName = EnumConverter.Convert(businessEvent.GetBillLayoutType());
            }

            // An empty layout name leaves valid false, so the template error is added.
            if (!string.IsNullOrEmpty(layoutName))
            {
                // Uri.Segments starts with "/" and keeps trailing slashes, so for /a/b/c/d/Item/x
                // index 5 is "Item/" and matches layout Item in any letter case. A path ending in
                // "Item" with no slash does not match.
                if (apiRequestContext.OriginalRequestUri.Segments.Length > 5 &&
                    !string.IsNullOrEmpty(apiRequestContext.OriginalRequestUri.Segments[5]) &&
                    apiRequestContext.OriginalRequestUri.Segments[5].Equals($"{layoutName}/", StringComparison.InvariantCultureIgnoreCase))
                {
                    valid = true;
                }
            }


            if (!valid)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.TemplateUidDoesNotBelongToSaleBillType));
            }

            return;
        }
    }
}
