/*
 * Reads tax tables for a company file as PayrollCategoryTaxTable entities. A static constructor
 * registers how the UID and Name properties map to TaxTable columns in the shared property map.
 * GetEntities fetches the matching rows into DTOs and converts each one to an entity, and
 * single-entity reads filter on the UID column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Row shape for the tax table query; ChangeCtr holds the raw change counter bytes that become
    /// RowVersion.
    /// </summary>
    public class PayrollCategoryTaxTableDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Name { get; set; }        
    }

    public class PayrollCategoryTaxTableRepository : ReadableRepositoryEx<PayrollCategoryTaxTable>
    {
        public PayrollCategoryTaxTableRepository(
            IApiRequestLogWriter requestLogWriter
        ) : base(
            new PayrollCategoryTaxTableRepositoryQueryHelperEx(requestLogWriter),
            requestLogWriter
        )
        {
        }
    }

    public partial class PayrollCategoryTaxTableRepositoryQueryHelperEx : QueryHelperEx<PayrollCategoryTaxTable>
    {
        public PayrollCategoryTaxTableRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        static PayrollCategoryTaxTableRepositoryQueryHelperEx()
        {
            // Runs once, before the type is first used, and writes the UID and Name entries into
            // the shared PropertyMapCache; Name maps to the Description column, not to a Name
            // column.
            PropertyMapCache[GetFullODataPropertyPathName((PayrollCategoryTaxTable i) => i.UID)] =
                new PropertyMapEntry(TaxTableFields.Uid);

            PropertyMapCache[GetFullODataPropertyPathName((PayrollCategoryTaxTable i) => i.Name)] =
                new PropertyMapEntry(TaxTableFields.Description);
        }

        protected override IEnumerable<PayrollCategoryTaxTable> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            IEnumerable<PayrollCategoryTaxTableDto> results;
            using (var api = new ApiAdapter(apiCompanyFile))
            {
                // ToList materializes the rows while the adapter is still open, so the deferred
                // Select below only walks the in-memory list after disposal.
                results = api.FetchQuery<PayrollCategoryTaxTableDto>(TaxTableQuery(filterPredicate)).ToList();
            }

            // The projection is lazy, so each enumeration of the returned sequence builds new
            // entity objects.
            return results.Select(x => new PayrollCategoryTaxTable
            {
                UID = x.UID,
                RowVersion = x.ChangeCtr.ToLong(),
                Name = x.Name
            });
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // Selects one tax table by its UID column.
            return TaxTableFields.Uid == id;
        }
    }
}
