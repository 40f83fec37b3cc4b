using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// A tax code; its id is the code itself, such as "GST".
    /// </summary>
    public class TaxCode : IEntity<string>, IBaseEntity
    {
        private bool _isNew;

        public string Id { get; set; }

        public long RowVersion { get; set; }

        public string Description { get; set; }

        public TaxCodeType TaxCodeType { get; set; }

        public decimal Rate { get; set; }

        public decimal Threshold { get; set; }

        public string TaxCollectedAccountId { get; set; }

        public string TaxPaidAccountId { get; set; }

        public string WithholdingCreditAccountId { get; set; }

        public string WithholdingPayableAccountId { get; set; }

        public string ImportDutyPayableAccountId { get; set; }

        public string LinkedCardId { get; set; }

        bool IBaseEntity.IsNew => _isNew;

        public void SetIsNew(bool isNew)
        {
            _isNew = isNew;
        }

        /// <summary>
        /// The company file's tax code type codes that decide which accounts a tax code links.
        /// </summary>
        public static class TaxCodeTypeFilters
        {
            public const int Import = 2;

            public const int ImportDuty = (int)Contracts.TaxCodeType.ImportDuty;

            public const int PAYGWithholdingSummary = (int)Contracts.TaxCodeType.WithholdingTaxResident;

            public const int PAYGWithholdingNonSummary = (int)Contracts.TaxCodeType.WithholdingTaxNonResident;
        }
    }
}
