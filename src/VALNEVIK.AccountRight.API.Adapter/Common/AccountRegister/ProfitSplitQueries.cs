/*
 * Builds, but does not run, the two LLBLGen QuerySpec queries that project profit split rows and
 * their allocation rows into DTOs. Each method makes its own QueryFactory and returns a
 * DynamicQuery for the caller to fetch. The two queries share no state and can be called in either
 * order. Allocations point back to their split through ProfitSplitRecordId.
 */
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    /// <summary>
    /// The company file's profit splits (with the company's last fiscal month) and their allocations, as read by the
    /// account register and profit and loss distribution queries.
    /// </summary>
    internal static class ProfitSplitQueries
    {
        /// <summary>
        /// Each split row is joined to the accounting property so that it carries LastFiscalMonth
        /// next to its fiscal year.
        /// </summary>
        public static DynamicQuery<ProfitSplitDto> ProfitSplits()
        {
            // The factory is kept in a local because both the From clause and the joined entity
            // come from it.
            var factory = new QueryFactory();
            return factory.Create()
                .From(factory.ProfitSplit
                    .InnerJoin(factory.AccountingProperty).On(AccountingPropertyFields.RecordId == AccountingPropertyFields.RecordId))
                .Select(() => new ProfitSplitDto
                {
                    RecordId = ProfitSplitFields.RecordId.ToValue<int>(),
                    CompanyType = ProfitSplitFields.CompanyType.ToValue<Huxley.API.Entities.ProfitSplit.ProfitSplitCompanyType>(),
                    FiscalYear = ProfitSplitFields.FiscalYear.ToValue<int>(),
                    LastFiscalMonth = AccountingPropertyFields.LastFiscalMonth.ToValue<int>(),
                    ChangeCtr = ProfitSplitFields.ChangeCtr.ToValue<byte[]>()
                });
        }

        /// <summary>
        /// There is no From clause, so QuerySpec takes the source from the allocation fields in the
        /// projection. PartnerAccountRecordId is the only nullable key, so an allocation may have
        /// no partner account.
        /// </summary>
        public static DynamicQuery<ProfitSplitAllocationDto> ProfitSplitAllocations()
        {
            return new QueryFactory().Create()
                .Select(() => new ProfitSplitAllocationDto
                {
                    ProfitSplitRecordId = ProfitSplitAllocationFields.ProfitSplitId.ToValue<int>(),
                    AllocationType = ProfitSplitAllocationFields.AllocationType.ToValue<Huxley.API.Entities.ProfitSplit.ProfitSplitAllocationType>(),
                    AllocationValue = ProfitSplitAllocationFields.AllocationValue.ToValue<decimal>(),
                    CurrentEarningsAccountRecordId = ProfitSplitAllocationFields.CurrentEarningsAccountId.ToValue<int>(),
                    RetainedEarningsAccountRecordId = ProfitSplitAllocationFields.RetainedEarningsAccountId.ToValue<int>(),
                    PartnerAccountRecordId = ProfitSplitAllocationFields.PartnerAccountId.ToValue<int?>(),
                    LineNumber = ProfitSplitAllocationFields.LineNumber.ToValue<int>(),
                    ChangeCtr = ProfitSplitAllocationFields.ChangeCtr.ToValue<byte[]>()
                });
        }
    }
}
