/*
 * Row shape for one job activity record: the job, the account and the period year and month. It
 * holds activity and year-end activity amounts, plus a change counter.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class JobRegisterDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int AccountId { get; set; }
        public JobLinkDto Job { get; set; }
        public decimal Activity { get; set; }
        public decimal YearEndActivity { get; set; }
    }
}
