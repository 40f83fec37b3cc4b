/*
 * Describes the company that owns the company file: its names, contact details, tax and
 * registration numbers, compliance region and serial number, with UID and RowVersion beside them.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The company that the company file belongs to; ReadOnly tells whether the file can be written to.
    /// </summary>
    public class Company : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string CompanyName { get; set; }

        public string Address { get; set; }

        public string PhoneNumber { get; set; }

        public string FaxNumber { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>
        /// Tax and registration numbers are strings, so leading zeros and separators pass through
        /// as given.
        /// </summary>
        public string ABNOrTFN { get; set; }

        public string ABNBranch { get; set; }

        public string ACN { get; set; }

        public string SalesTaxNumber { get; set; }

        public string PayeeNumber { get; set; }

        public string GSTRegistrationNumber { get; set; }

        public string CompanyRegistrationNumber { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>
        /// A ComplianceRegion value, where the AU and NZ names each share one code.
        /// </summary>
        public ComplianceRegion Region { get; set; }

        public string SerialNumber { get; set; }
    }
}
