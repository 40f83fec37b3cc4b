using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A tax code of the company file; the accounts it posts to depend on its type (GST, import duty, withholding).
    /// </summary>
    public class TaxCode : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public TaxCodeType Type { get; set; }

        public decimal Rate { get; set; }

        public AccountLink TaxCollectedAccount { get; set; }

        public AccountLink TaxPaidAccount { get; set; }

        public AccountLink WithholdingCreditAccount { get; set; }

        public AccountLink WithholdingPayableAccount { get; set; }

        public AccountLink ImportDutyPayableAccount { get; set; }

        public SupplierLink LinkedSupplier { get; set; }

        public decimal LuxuryCarTaxThreshold { get; set; }

        public DateTime? LastModified { get; set; }
    }
}
