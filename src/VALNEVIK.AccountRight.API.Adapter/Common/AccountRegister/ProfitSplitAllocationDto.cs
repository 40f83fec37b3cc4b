/*
 * One allocation line of a profit split. The adjuster links it to its split by ProfitSplitRecordId
 * and orders lines by LineNumber. It credits CurrentEarningsAccountRecordId and treats
 * AllocationValue as a percentage or fixed amount by AllocationType.
 */
using VALNEVIK.Huxley.API.Entities.ProfitSplit;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    public class ProfitSplitAllocationDto
    {
        public int ProfitSplitRecordId { get; set; }
        public ProfitSplitAllocationType AllocationType { get; set; }
        public decimal AllocationValue { get; set; }
        public int CurrentEarningsAccountRecordId { get; set; }
        public int LineNumber { get; set; }
        public int RetainedEarningsAccountRecordId { get; set; }
        public int? PartnerAccountRecordId { get; set; }
        public byte[] ChangeCtr { get; set; }
    }
}
