/*
 * Supplier payment XPS creator. It supplies the base creator with one FormPrintingParams entry for
 * the given record, set to the requested copy count.
 */
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SupplierPaymentXpsCreator : XpsCreator
    {

        public SupplierPaymentXpsCreator(IFormDataModelFactoryHelper queryHelper, IApiRequestLogWriter requestLogWriter) 
            : base(queryHelper, requestLogWriter)
        {
        }

        /// <summary>
        /// No range check is made on copies; whatever the caller passes becomes NoOfCopies.
        /// </summary>
        protected override IEnumerable<FormPrintingParams> GetFormPrintingMetadata(int recordId, int copies)
        {
            return new List<FormPrintingParams>
            {
                new FormPrintingParams(recordId) {NoOfCopies = copies}
            };
        }
    }
}
