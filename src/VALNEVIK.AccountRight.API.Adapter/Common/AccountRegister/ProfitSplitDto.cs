/*
 * A profit split for one fiscal year. CalculateRangeAndApplyOrdering fills StartOfFiscalYear and
 * EndOfFiscalYear from FiscalYear and LastFiscalMonth, with the end exclusive.
 */
using System;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;

namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    public class ProfitSplitDto
    {
        public int RecordId { get; set; }
        public ProfitSplitCompanyType CompanyType { get; set; }
        public int FiscalYear { get; set; }
        public int LastFiscalMonth { get; set; }
        public DateTime StartOfFiscalYear { get; set; }
        public DateTime EndOfFiscalYear { get; set; }
        public byte[] ChangeCtr { get; set; }
    }
}
