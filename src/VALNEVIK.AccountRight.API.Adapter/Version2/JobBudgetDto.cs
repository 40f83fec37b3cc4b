/*
 * Row shape for one job's budget amount against one account, with its change counter.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class JobBudgetDto
    {
        public int JobId { get; set; }
        public int AccountId { get; set; }
        public decimal Amount { get; set; }
        public Byte[] ChangeCtr { get; set; }
    }
}
