/*
 * Base card that Customer, Supplier, Employee and PersonalCard extend with their own fields. It
 * holds the name, card type, active flag, addresses and balance, plus the IsNew flag reported to
 * IBaseEntity and set only through SetIsNew.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// A card of the company file: a customer, supplier, employee or personal contact.
    /// </summary>
    public class Contact : IEntity<string>, IBaseEntity
    {
        private bool _isNew;

        public string Id { get; set; }

        public long RowVersion { get; set; }

        public string CoLastName { get; set; }

        public string FirstName { get; set; }

        /// <summary>
        /// Left unset, this reads ContactType.All, the enum's zero value.
        /// </summary>
        public ContactType Type { get; set; }

        public bool IsIndividual { get; set; }

        public string EnteredId { get; set; }

        public bool IsActive { get; set; }

        public string Description { get; set; }

        public string Tags { get; set; }

        /// <summary>
        /// The class does not create this list, so it is null until assigned.
        /// </summary>
        public List<Address> Addresses { get; set; }

        public decimal CurrentBalance { get; set; }

        bool IBaseEntity.IsNew => _isNew;

        /// <summary>
        /// The only writer of the flag that IBaseEntity.IsNew reports.
        /// </summary>
        public void SetIsNew(bool isNew)
        {
            _isNew = isNew;
        }
    }
}
