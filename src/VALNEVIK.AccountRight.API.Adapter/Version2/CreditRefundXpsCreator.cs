/*
 * Supplies the print parameters for credit refund XPS documents and leaves form-data building and
 * rendering to the XpsCreator base.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CreditRefundXpsCreator : XpsCreator
    {
        public CreditRefundXpsCreator(IFormDataModelFactoryHelper queryHelper, IApiRequestLogWriter requestLogWriter) 
            : base(queryHelper, requestLogWriter)
        {
        }

        /// <summary>
        /// Returns exactly one FormPrintingParams for the record id, with the copy count passed
        /// through unchanged; GetDocument asks for 1.
        /// </summary>
        protected override IEnumerable<FormPrintingParams> GetFormPrintingMetadata(int recordId, int copies)
        {
            return new List<FormPrintingParams>
            {
                new FormPrintingParams(recordId)
                {
                    NoOfCopies = copies
                }
            };
        }
    }
}
