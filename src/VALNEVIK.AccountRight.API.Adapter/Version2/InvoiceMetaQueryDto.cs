namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Version2.Contracts;

    /// <summary>
    /// An invoice query row that also carries the company file's details, read together with the
    /// invoice.
    /// </summary>
    public class InvoiceMetaQueryDto : InvoiceQueryDto
    {
        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        public CompanyMeta Company { get; set; }
    }    
}
