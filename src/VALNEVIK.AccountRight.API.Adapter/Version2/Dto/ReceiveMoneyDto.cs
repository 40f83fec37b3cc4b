/*
 * Carries a receive-money record's UID and number.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
	public class ReceiveMoneyDto
	{
		public Guid ReceiveMoneyUID { get; set; }
        public string ReceiveMoneyNumber { get; set; }
    }
}
