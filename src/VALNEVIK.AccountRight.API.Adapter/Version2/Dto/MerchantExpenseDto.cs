/*
 * Pairs a spend-money transaction's UID with its number.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    public class MerchantExpenseDto
    {
        public Guid SpendMoneyUid { get; set; }

        public string SpendMoneyNumber { get; set; }
    }
}
