/*
 * Reads tax payroll categories by limiting the base query to the Tax category type. GetEntities
 * opens a short-lived ApiAdapter and caches the company file's account links and tax table
 * revision date in fields, then lets the base class build the entities. MapEntity reads only those
 * cached fields, so it depends on GetEntities having run first in the same read.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.API.Enums.Payroll;
using CategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class PayrollCategoryTaxRepositoryQueryHelperEx : PayrollCategoryRepositoryQueryHelperBaseEx<PayrollCategoryTax, PayrollCategoryTaxDto>
    {
        private Dictionary<int, AccountLink> _accountLinks;
        private DateTime? _revisionDate;

        public PayrollCategoryTaxRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IPredicate PayrollCategoryFilter()
        {
            return PayrollCategoryFields.Type == CategoryType.Tax;
        }

        protected override IEnumerable<PayrollCategoryTax> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = adapter.GetAccountLinks();
                _revisionDate = adapter.GetTaxTableRevisionDate();
            }
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override void MapEntity(PayrollCategoryTax entity, PayrollCategoryTaxDto x)
        {
            // A null AccountId becomes key 0. Any key missing from the cached links makes the
            // dictionary indexer throw KeyNotFoundException.
            entity.PayableAccount = _accountLinks[x.AccountId.GetValueOrDefault()];
            // Every tax category read in one call gets the same revision date, which is loaded
            // once per GetEntities call.
            entity.TaxTableRevisionDate = _revisionDate;
        }
    }
}
