/*
 * Sets the online payment method on sale events up to a cutoff date and reports how many events
 * changed. Before any update, the requested method is checked against the two recognised options.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceOnlinePaymentMethodOperationHelper : OperationHelper<InvoiceOnlinePaymentMethodUpdate, InvoiceOnlinePaymentMethodUpdateResponse>
    {
        public override InvoiceOnlinePaymentMethodUpdateResponse ExecuteInternal(IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile, InvoiceOnlinePaymentMethodUpdate apiEntity)
        {
            // Validation runs before the service call, so a rejected method leaves every sale
            // event untouched.
            ValidateOnlinePaymentMethod(apiEntity.OnlinePaymentMethod);

            // The service takes the method as its integer enum value.
            var onlinePaymentMethod = (int)apiEntity.OnlinePaymentMethod;
            var eventUpdateCount = apiCompanyFile.CreateService<ISaleEventService>().UpdateOnlinePaymentMethod(apiEntity.CutoffDate, onlinePaymentMethod);

            return new InvoiceOnlinePaymentMethodUpdateResponse
            {
                AffectedCount = eventUpdateCount
            };
        }

        /// <summary>
        /// Any value other than Charges or NoCharges, such as an undefined number cast to the enum,
        /// raises a ValidationException. The exception carries one error that points at the
        /// OnlinePaymentMethod path.
        /// </summary>
        private void ValidateOnlinePaymentMethod(OnlinePaymentOption onlinePaymentMethod)
        {
            if (onlinePaymentMethod != OnlinePaymentOption.Charges &&
                onlinePaymentMethod != OnlinePaymentOption.NoCharges)
            {
                var errors = new List<ValidationResult>();
                errors.Add(
                    new ValidationResult(
                        ValidationErrorCodes.InvoicePaymentMethodNotRecognised,
                        JSonPath.PathFor<InvoiceOnlinePaymentMethodUpdate, OnlinePaymentOption>(
                            c => c.OnlinePaymentMethod), Severity.Error));

                throw new ValidationException(errors);
            }
        }
    }
}
