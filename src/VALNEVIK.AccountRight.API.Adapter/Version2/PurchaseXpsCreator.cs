/*
 * Builds print metadata for purchase forms for the XpsCreator base, using the purchase status and
 * type fixed when the creator is constructed. Each GetFormPrintingMetadata call yields one
 * parameter set for the requested record, so one creator instance prints forms of a single status
 * and type.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using FormPurchaseParams = VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices.FormPurchaseParams;
using FormPurchaseStatus = VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices.FormPurchaseStatus;
using FormPurchaseType = VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Invoices.FormPurchaseType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseXpsCreator : XpsCreator
    {
        private readonly FormPurchaseStatus _purchaseStatus;
        private readonly FormPurchaseType _formPurchaseType;

        /// <summary>
        /// The status and type are stored once here and reused on every GetFormPrintingMetadata
        /// call, so an instance cannot switch status or type later.
        /// </summary>
        public PurchaseXpsCreator(IFormDataModelFactoryHelper queryHelper, FormPurchaseStatus status,
            FormPurchaseType formPurchaseType, IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter)
        {
            _purchaseStatus = status;
            _formPurchaseType = formPurchaseType;
        }

        /// <summary>
        /// Returns one FormPurchaseParams in a list. For example, recordId 42 with copies 2 gives
        /// one entry for record 42 with NoOfCopies 2 and the stored status and type.
        /// </summary>
        protected override IEnumerable<FormPrintingParams> GetFormPrintingMetadata(int recordId, int copies)
        {
            return new List<FormPrintingParams>
            {
                new FormPurchaseParams(recordId)
                {
                    NoOfCopies = copies,
                    PurchaseStatus = _purchaseStatus,
                    PurchaseType = _formPurchaseType
                }
            };
        }
    }
}
