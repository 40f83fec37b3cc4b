// Stand-in for Huxley's category and tax code business objects.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class CategoryObject : BusinessObjectBase, ISAPICategory
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; } = true;
    }

    internal sealed class TaxCodeObject : BusinessObjectBase, ISAPITaxCode
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public TaxCodeType CodeType { get; set; }

        public double Rate { get; set; }

        public int? CollectedAccountId { get; set; }

        public int? PaidAccountId { get; set; }

        public decimal Threshold { get; set; }

        public int? LinkedCardId { get; set; }
    }
}
