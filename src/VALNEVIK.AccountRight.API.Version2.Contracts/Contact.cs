/*
 * Carries the fields every kind of card shares, with Customer deriving from it to add selling and
 * payment details. Type tells the kind of card, and the custom lists and fields are held as
 * Identifier values.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A card of the company file (customer, supplier, employee or other contact), with the fields all kinds share.
    /// </summary>
    public class Contact : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string DisplayID { get; set; }

        /// <summary>
        /// ContactType starts at 1, so an unset Type is 0 and names no kind.
        /// </summary>
        public ContactType Type { get; set; }

        public bool IsIndividual { get; set; }

        public string CompanyName { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public bool IsActive { get; set; }

        public string Notes { get; set; }

        public decimal CurrentBalance { get; set; }

        public bool HasPhoto { get; set; }

        /// <summary>
        /// Addresses and Identifiers are not initialised and stay null until set.
        /// </summary>
        public List<Address> Addresses { get; set; }

        public List<Identifier> Identifiers { get; set; }

        public Identifier CustomList1 { get; set; }

        public Identifier CustomList2 { get; set; }

        public Identifier CustomList3 { get; set; }

        public Identifier CustomField1 { get; set; }

        public Identifier CustomField2 { get; set; }

        public Identifier CustomField3 { get; set; }

        /// <summary>
        /// Nullable, so a card may carry no modification time.
        /// </summary>
        public DateTime? LastModified { get; set; }
    }
}
