/*
 * Declares the row type and the read-only repository for tax payroll categories. The DTO adds
 * nothing to the shared category columns, and the repository only hands a new tax query helper and
 * the log writer to its base class.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PayrollCategoryTaxDto : PayrollCategoryDto
    {        
    }

    public class PayrollCategoryTaxRepository : ReadableRepositoryEx<PayrollCategoryTax>
    {
        public PayrollCategoryTaxRepository(IApiRequestLogWriter requestLogWriter) : base(new PayrollCategoryTaxRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
