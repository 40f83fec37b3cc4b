using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.ForeignCurrency;
using VALNEVIK.Huxley.Core.Models.Entities.AccountRight;
using VALNEVIK.Huxley.Core.Models.Entities.Financial;
using VALNEVIK.Huxley.Core.Models.Entities.Payroll;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.API.Data.Models;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters;
using VALNEVIK.Huxley.RF.API.Reports;
using VALNEVIK.Huxley.RF.API.Reports.ReportStructures;
using VALNEVIK.Huxley.RF.API.XpsFormsCreator.XpsCreator;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SupplierPaymentXpsCreator : XpsCreator
    {

        public SupplierPaymentXpsCreator(IFormDataModelFactoryHelper queryHelper, IApiRequestLogWriter requestLogWriter) 
            : base(queryHelper, requestLogWriter)
        {
        }

        protected override IEnumerable<FormPrintingParams> GetFormPrintingMetadata(int recordId, int copies)
        {
            return new List<FormPrintingParams>
            {
                new FormPrintingParams(recordId) {NoOfCopies = copies}
            };
        }
    }
}
