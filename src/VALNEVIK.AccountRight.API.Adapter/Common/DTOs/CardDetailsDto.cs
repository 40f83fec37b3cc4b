/*
 * Carries a card's record id, formatted name and first address line, together with its statement
 * code, reference and particulars.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public class CardDetailsDto
    {
        public int CardRecordId { get; set; }
        public string CardFormattedName { get; set; }
        public string FormattedAddress1 { get; set; }
        public string StatementCode { get; set; }
        public string StatementReference { get; set; }
        public string StatementParticulars { get; set; }
    }
}
