/*
 * Lightweight account record whose ToAccountId joins AcctType and AccountNumber, zero-padded to
 * four digits, so type 1 with number 23 gives "1-0023".
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common.AccountRegister
{
    public class AccountLightDto
    {
        public int RecordId { get; set; }
        public short AcctType { get; set; }
        public int AccountNumber { get; set; }
		public int? ParentAccountId { get; set; }
		public string ToAccountId()
		{
		    return $"{AcctType}-{AccountNumber:D4}";
		}
	}
}
